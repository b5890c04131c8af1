/*
 * Describes an HTTP call as a URL plus optional headers, verb and multipart body; null or default
 * members are left out of the JSON, so a plain GET serializes as just its url.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Request
    {
        public Request(Uri url, Header headers = null, Verb verb = Verb.Get, Multipart multiparts = null)
        {
            Url = url;
            Headers = headers;
            Verb = verb;
            Multiparts = multiparts;
        }

        [JsonProperty(PropertyName = "url", Required = Required.Always)]
        public Uri Url { get; private set; }

        [JsonProperty(PropertyName = "headers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Header Headers { get; private set; }

        /// <summary>
        /// IgnoreAndPopulate omits verb when it is Get and fills Get back in when the property is
        /// absent.
        /// </summary>
        [JsonProperty(PropertyName = "verb", Required = Required.Default, DefaultValueHandling =DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue(Verb.Get)]
        public Verb Verb { get; private set; }

        [JsonProperty(PropertyName = "multiparts", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Multipart Multiparts { get; private set; }
    }

}
