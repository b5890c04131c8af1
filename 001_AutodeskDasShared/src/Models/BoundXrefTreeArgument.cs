/*
 * A bound URL argument: the fields shared with XrefTreeArgument plus OnDemand and Zip flags.
 * Resolve produces a copy whose URL and header values have a token substituted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BoundXrefTreeArgument : XrefTreeArgumentBase<BoundXrefTreeArgument>, IBoundArgument
    {
        /// <summary>
        /// Used by BoundArgumentCreationConverter, which populates it from JSON; the verb starts as
        /// Get.
        /// </summary>
        public BoundXrefTreeArgument() : base(null, null, Verb.Get, null, null, null, false, null) { }

        public BoundXrefTreeArgument(Uri url,
            Header headers,
            Verb verb,
            string localName,
            IReadOnlyCollection<BoundXrefTreeArgument> references = null,
            string pathInZip = null,
            bool optional = false,
            bool onDemand = false,
            bool zip = false,
            Multipart multiparts = null
        ) : base(url, headers, verb, localName, references, pathInZip, optional, multiparts)
        {
            OnDemand = onDemand;
            Zip = zip;
        }

        /// <summary>
        /// With Populate, an ondemand or zip missing from the JSON sets the flag to its
        /// DefaultValue, false.
        /// </summary>
        [JsonProperty("ondemand", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool OnDemand { get; private set; }

        [JsonProperty("zip", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool Zip { get; private set; }

        /// <summary>
        /// Not marked JsonProperty, so under OptIn it is neither read nor written.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Every occurrence of token is replaced by value. For example, a URL ending in /{id}/data
        /// with token {id} and value 42 ends in /42/data. The original instance is left unchanged.
        /// </summary>
        public IBoundArgument Resolve(string token, string value)
        {
            Uri url;
            try
            {
                // If the substituted text is not a valid absolute URI, the UriFormatException is
                // rethrown as an ArgumentException for parameter url.
                url = new Uri(Url.ToString().Replace(token, value));
            }
            catch (UriFormatException x)
            {
                throw new ArgumentException("Invalid URL.", "url", x);
            }

            // Header names are kept and only the values are substituted; absent headers stay null.
            Header headers = null;
            if (Headers != null)
            {
                headers = new Header();
                foreach (var kv in Headers)
                    headers.Add(kv.Key, kv.Value.Replace(token, value));
            }

            return new BoundXrefTreeArgument(
                url,
                headers,
                Verb,
                LocalName,
                References,
                PathInZip,
                Optional,
                OnDemand,
                Zip,
                Multiparts
            );
        }
    }
}
