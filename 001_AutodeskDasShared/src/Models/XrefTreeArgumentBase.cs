/*
 * An abstract request that adds xref tree fields to the url, headers, verb and multipart data
 * passed to Request. The added fields are a local name, a path inside a zip, an optional flag and
 * a collection of references of type T. Values are set only in the constructor and serialized with
 * opt-in, and a null local name, path or references is left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models
{

    /// <summary>
    /// Xref Tree's argument base
    /// </summary>
    /// <typeparam name="T">Reference</typeparam>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class XrefTreeArgumentBase<T> : Request
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public XrefTreeArgumentBase(Uri url, Header headers, Verb verb, string localName, IReadOnlyCollection<T> references, string pathInZip = null, bool optional = false, Multipart multiparts = null) :
            base(url, headers, verb, multiparts)
        {
            // When the JSON omits optional, its DefaultValue together with Populate handling makes
            // Json.NET read it as false.
            Optional = optional;
            PathInZip = pathInZip;
            LocalName = localName;
            References = references;
        }

        /// <summary>
        /// Xref optional
        /// </summary>
        [JsonProperty(PropertyName = "optional", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool Optional { get; private set; }

        /// <summary>
        /// Xref localName
        /// </summary>
        [JsonProperty(PropertyName = "localName", NullValueHandling = NullValueHandling.Ignore)]
        public string LocalName { get; private set; }

        /// <summary>
        /// Xref pathInZip
        /// </summary>
        [JsonProperty(PropertyName = "pathInZip", NullValueHandling = NullValueHandling.Ignore)]
        public string PathInZip { get; private set; }

        /// <summary>
        /// Xref
        /// </summary>
        [JsonProperty(PropertyName = "references", NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyCollection<T> References { get; private set; }
    }
}
