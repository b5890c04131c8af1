/*
 * Websocket message actions serialized by their EnumMember names, with explicit values 1 to 5.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum WebSocketActions
    {
        /// <summary>
        /// Two work item post actions: the JSON string "postWorkItem" maps to PostWorkItemV1, and
        /// "post-workitem" maps to PostWorkItemV2.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "postWorkItem")]
        PostWorkItemV1 = 1,

        [System.Runtime.Serialization.EnumMember(Value = "post-workitem")]
        PostWorkItemV2 = 2,

        [System.Runtime.Serialization.EnumMember(Value = "error")]
        Error = 3,

        [System.Runtime.Serialization.EnumMember(Value = "status")]
        Status = 4,
        [System.Runtime.Serialization.EnumMember(Value = "progress")]
        Progress = 5,
    }
}
