using System;
using Autodesk.Das.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.Das.Local
{
    // Base class to represent a work item result.
    internal abstract class WorkItemResult
    {
        /// <summary>
        /// The ID corresponding the WorkItem passed to the engine (Autodesk.Das.Shared.Models.WorkItem::Id).
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public SimpleId Id { get; private set; }

        /// <summary>
        /// The name of the argument corresponding to the result.
        /// </summary>
        [JsonProperty(PropertyName = "name", Required = Required.Always)]
        public string Name { get; private set; }

        /// <summary>
        /// Both fields are Required.Always, so a null id or name makes serialization of the result
        /// throw.
        /// </summary>
        public WorkItemResult(SimpleId id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
    }

    // WorkItemResult that holds the Url to a result that is a file on the server.
    internal class WorkItemResultFile : WorkItemResult
    {
        /// <summary>
        /// Full url to the resource.
        /// </summary>
        [JsonProperty(PropertyName = "url", Required = Required.Always)]
        public Uri Url { get; private set; }

        /// <summary>
        /// The factory sends this with the OutputFileReady action.
        /// </summary>
        public WorkItemResultFile(SimpleId id, string name, Uri url) : base(id, name)
        {
            this.Url = url;
        }
    }

    // WorkItemResult that holds a json object value that is a json object of simple types.
    internal class WorkItemResultJson : WorkItemResult
    {
        /// <summary>
        /// The json formatted string.
        /// </summary>
        [JsonProperty(PropertyName = "json", Required = Required.Always)]
        public JObject Json { get; private set; }

        /// <summary>
        /// The factory sends this with OutputJsonReady. The JObject is written as a nested JSON
        /// object, not as an escaped string.
        /// </summary>
        public WorkItemResultJson(SimpleId id, string name, JObject json) : base(id, name)
        {
            this.Json = json;
        }
    }
}
