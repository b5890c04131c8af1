/*
 * An argument holding a plain string, written to JSON as a bare string by StringArgumentConverter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(StringArgumentConverter))]
    public class StringArgument : IArgument, IBoundArgument
    {
        public StringArgument(string v)
        {
            Value = v;
        }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; private set; }

        /// <summary>
        /// Replaces every occurrence of token in Value and returns a new StringArgument.
        /// </summary>
        public IBoundArgument Resolve(string token, String value)
        {
            return new StringArgument(Value.Replace(token, value));
        }

        /// <summary>
        /// Holds no URL, so there is nothing to check against the allowed bases.
        /// </summary>
        public void VerifyUrls(ISet<Uri> allowedUrlBaseSet)
        {
        }
    }
}
