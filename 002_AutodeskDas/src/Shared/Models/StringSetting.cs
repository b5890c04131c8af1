/*
 * A setting holding a plain string plus a flag marking it as an environment variable. JSON keeps
 * value only when it is not null, and isEnvironmentVariable only when it is true. The internal
 * empty constructor lets SettingConverter populate an instance.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models
{
	[JsonObject(MemberSerialization.OptIn)]
	public class StringSetting : ISetting
	{
		public StringSetting(string v, bool isEnvironmentVariable = false)
		{
			this.Value = v;
			this.IsEnvironmentVariable = isEnvironmentVariable;
		}

		internal StringSetting()
		{

		}

		[JsonProperty(PropertyName = "value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Value { get; init; }

		[JsonProperty(PropertyName = "isEnvironmentVariable", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		[DefaultValue(false)]
		public bool IsEnvironmentVariable { get; init; }
	}
}
