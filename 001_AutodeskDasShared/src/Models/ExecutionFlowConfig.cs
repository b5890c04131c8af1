/*
 * Two enums whose members serialize to and from JSON as the lowercase strings in their EnumMember
 * attributes, not as the underlying numbers.
 */
using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// Pending and InProgress are negative, Cancelled is 1, the failure members sit in 100 to 104,
    /// and Success is 256.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Status
    {
        [EnumMember(Value = "pending")]
        Pending = -2,
        [EnumMember(Value = "inprogress")]
        InProgress = -1,
        [EnumMember(Value = "cancelled")]
        Cancelled = 1,
        [EnumMember(Value = "failedLimitDataSize")]
        FailedLimitDataSize = 100,
        [EnumMember(Value = "failedLimitProcessingTime")]
        FailedLimitProcessingTime = 101,
        [EnumMember(Value = "failedDownload")]
        FailedDownload = 102,
        [EnumMember(Value = "failedInstructions")]
        FailedInstructions = 103,
        [EnumMember(Value = "failedUpload")]
        FailedUpload = 104,
        [EnumMember(Value = "success")]
        Success = 256
    }

    /// <summary>
    /// Members take 0 through 5 in declaration order, so reordering them shifts their numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Verb
    {
        [EnumMember(Value = "get")]
        Get,
        [EnumMember(Value = "head")]
        Head,
        [EnumMember(Value = "put")]
        Put,
        [EnumMember(Value = "post")]
        Post,
        [EnumMember(Value = "patch")]
        Patch,
        [EnumMember(Value = "read")]
        Read,
    }
}
