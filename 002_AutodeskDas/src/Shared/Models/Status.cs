/*
 * Work item status that Newtonsoft.Json reads and writes by its EnumMember strings, while code
 * keeps explicit numeric values for grouping.
 */
using Newtonsoft.Json;
namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// Serialized as the EnumMember strings, not numbers. Ongoing states are negative, Cancelled is
    /// 1, failures run 101 to 106 and Success is 256.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Status
    {
        [System.Runtime.Serialization.EnumMember(Value = "pending")]
        Pending = -2,
        [System.Runtime.Serialization.EnumMember(Value = "inprogress")]
        InProgress = -1,
        [System.Runtime.Serialization.EnumMember(Value = "cancelled")]
        Cancelled = 1,
        /// <summary>
        /// For example, the JSON string "failedDownload" deserializes to FailedDownload, whose
        /// numeric value is 102.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "failedLimitProcessingTime")]
        FailedLimitProcessingTime = 101,
        [System.Runtime.Serialization.EnumMember(Value = "failedDownload")]
        FailedDownload = 102,
        [System.Runtime.Serialization.EnumMember(Value = "failedInstructions")]
        FailedInstructions = 103,
        [System.Runtime.Serialization.EnumMember(Value = "failedUpload")]
        FailedUpload = 104,
        [System.Runtime.Serialization.EnumMember(Value = "failedUploadOptional")] 
        FailedUploadOptional = 105,
        [System.Runtime.Serialization.EnumMember(Value = "failed")]
        Failed = 106,
        /// <summary>
        /// Explicit values do not depend on declaration order, so (int)Status.Success stays 256
        /// even if members are reordered.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "success")]
        Success = 256,
    }
}
