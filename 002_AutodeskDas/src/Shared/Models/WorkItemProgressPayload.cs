/*
 * A progress report for one work item: the required id and an optional progress string omitted
 * when null. Json.NET builds it through the marked constructor, matching id and progress by
 * parameter name.
 */
using Autodesk.Das.Shared.Models.DesignAutomation;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class WorkItemProgressPayload
	{
		[JsonConstructor]
		public WorkItemProgressPayload(SimpleId id, string progress)
		{
			Id = id;
			Progress = progress;
		}

		[JsonProperty(PropertyName = "id", Required = Required.Always)]
		public SimpleId Id { get; init; }

		[JsonProperty(PropertyName = "progress", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Progress { get; init; }
	}
}
