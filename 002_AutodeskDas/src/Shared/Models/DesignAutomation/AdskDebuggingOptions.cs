using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models.DesignAutomation;

/// <summary>
/// Debugging options a work item carries as JSON text in its adskDebug argument.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class AdskDebuggingOptions
{
    /// <summary>
    /// "true" or "false": whether the job folder is uploaded for debugging.
    /// </summary>
    [JsonProperty(PropertyName = "uploadJobFolder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string UploadJobFolder { get; init; }
}
