/*
 * Request verbs serialized as lowercase strings such as "get" or "read" rather than numbers; the
 * underlying values run 0 to 5 in declaration order.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Verb
    {
        [System.Runtime.Serialization.EnumMember(Value = "get")]
        Get,
        [System.Runtime.Serialization.EnumMember(Value = "head")]
        Head,
        [System.Runtime.Serialization.EnumMember(Value = "put")]
        Put,
        [System.Runtime.Serialization.EnumMember(Value = "post")]
        Post,
        [System.Runtime.Serialization.EnumMember(Value = "patch")]
        Patch,
        /// <summary>
        /// Read is the only member that is not a standard HTTP method name.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "read")]
        Read
    }
}
