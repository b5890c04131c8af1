using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// Units of work that contains a request and a reply end point.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Job
    {
        /// <summary>
        /// The job command line and downloadable resources.
        /// </summary>
        public Job(
            SimpleId id,
            AliasId activityId,
            string[] commandLine,
            BoundDownloadableEngine engine,
            IReadOnlyDictionary<string, ISetting> settings,
            IReadOnlyCollection<BoundDownloadable> apps,
            IReadOnlyDictionary<string, IBoundArgument> boundArguments,
            StatusEndPoints status,
            BackendLimits quotas
        )
        {
            this.ActivityId = activityId;
            this.Id = id;
            this.CommandLine = commandLine;
            this.Engine = engine;
            this.Settings = settings;
            this.Apps = apps;
            this.BoundArguments = boundArguments;
            this.Status = status;
            this.Quotas = quotas;
        }

        /// <summary>
        /// The command line with the ParameterSet and IEngine
        /// input & output low or absolute path.
        /// </summary>
        [JsonProperty(PropertyName = "commandLine", Required = Required.Always)]
        public string[] CommandLine { get; private set; }

        /// <summary> Transient options</summary>
        [JsonProperty(PropertyName = "settings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyDictionary<string, ISetting> Settings { get; private set; }

        /// <summary> Job identifier.</summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public SimpleId Id { get; private set; }

        /// <summary> Wire format transient reference to an AppId and an AliasId </summary>
        [JsonProperty(PropertyName = "activityId", Required = Required.Always)]
        public AliasId ActivityId { get; private set; }

        /// <summary> Engine: AppId, url (publicly accessible) and etag.</summary>
        [JsonProperty(PropertyName = "engine", Required = Required.Always)]
        public BoundDownloadableEngine Engine { get; private set; }

        /// <summary> Apps: AppId, url (publicly accessible) and etag. </summary>
        [JsonProperty(PropertyName = "apps", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyCollection<BoundDownloadable> Apps { get; private set; }

        /// <summary> Absolute url to which status updated are <see cref="PUT" />. </summary>
        [JsonProperty(PropertyName = "status", Required = Required.Always)]
        public StatusEndPoints Status { get; private set; }

        /// <summary>
        /// Pre-signed input and output values
        /// using <see cref="IBoundArgument.LocalName"/> for the dictionary key.
        /// </summary>
        [JsonProperty(PropertyName = "boundArguments", Required = Required.Always)]
        public IReadOnlyDictionary<string, IBoundArgument> BoundArguments { get; private set; }

        /// <summary>
        /// Required on both read and write. JSON without "quotas" fails to deserialize.
        /// </summary>
        [JsonProperty(PropertyName = "quotas", Required = Required.Always)]
        public BackendLimits Quotas { get; private set; }

        /// <summary> Convert from a JSON string. </summary>
        public static Job FromJson(string json) => JsonConvert.DeserializeObject<Job>(json);

        /// <summary> Convert to a JSON string. </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Maps each reference and its nested references to bound form. Null input gives null, so a
        /// leaf whose References is null keeps null children rather than an empty list.
        /// </summary>
        public static IReadOnlyCollection<BoundXrefTreeArgument> GetBoundReferences(IReadOnlyCollection<XrefTreeArgument> references)
        {
            if (references == null)
            {
                return null;
            }

            var coll = new List<BoundXrefTreeArgument>();
            Action<IReadOnlyCollection<XrefTreeArgument>> Recursive = null;
            Recursive = (inRefs) =>
            {
                foreach (var m in inRefs)
                {
                    // Children are converted by calling GetBoundReferences on m.References, so the
                    // whole subtree is carried over at each level.
                    coll.Add(new BoundXrefTreeArgument(m.Url, m.Headers, m.Verb, m.LocalName, GetBoundReferences(m.References), m.PathInZip, m.Optional, false, false, null));
                }
            };
            Recursive(references);

            return coll;
        }

        /// <summary>
        /// Replaces every occurrence of token with value, both in each bound argument and in each
        /// command line element. BoundArguments and CommandLine must be non-null, and token must be
        /// non-empty because string.Replace throws on an empty old value.
        /// </summary>
        public void Resolve(string token, string value)
        {
            // A new dictionary is built with the same keys, so each key still equals the
            // argument's LocalName.
            BoundArguments = BoundArguments.ToDictionary(a => a.Key, a => a.Value.Resolve(token, value));
            // Ordinal, case-sensitive replace. With token "$out" and value "r.zip", "-o $out"
            // becomes "-o r.zip".
            CommandLine = CommandLine
                .Select(command => command.Replace(token, value))
                .ToArray();
        }

        /// <summary>
        /// A resource the worker downloads. Only Id, Url and ETag are serialized.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class BoundDownloadable
        {
            /// <summary>Analytics using the uploader/comsumer <see cref="AppId.Owner"/></summary>
            public BoundDownloadable(VersionId id, Uri url, string eTag = null)
            {
                this.Id = id;
                this.Url = url;
                this.ETag = eTag;
            }

            /// <summary> App identifier.</summary>
            [JsonProperty(PropertyName = "id", Required = Required.Always)]
            public VersionId Id { get; private set; }

            /// <summary> Publicly readable url.</summary>
            [JsonProperty(PropertyName = "url", Required = Required.Always)]
            public Uri Url { get; private set; }

            /// <summary> Publicly readable Etag.</summary>
            [JsonProperty(PropertyName = "eTag", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
            public string ETag { get; private set; }

            /// <summary>
            /// Absolute path to file on disk.
            /// For internal use only.
            /// </summary>
            public string Path { get; set; }
        }

        /// <summary>
        /// The engine never carries an ETag, because the base constructor is always given null.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class BoundDownloadableEngine : Job.BoundDownloadable
        {
            public BoundDownloadableEngine(VersionId id, Uri url, string productVersion) : base(id, url, null)
            {
                this.ProductVersion = productVersion;
            }

            /// <summary>
            /// Unlike ETag, productVersion must be present in the JSON.
            /// </summary>
            [JsonProperty(PropertyName = "productVersion", Required = Required.Always)]
            public string ProductVersion { get; private set; }
        }

        /// <summary>
        /// All three endpoints are required, so a job cannot be read from JSON without report and
        /// status targets.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class StatusEndPoints
        {
            public StatusEndPoints(Request writableReportUrl, Request readableReportUrl, Request writableStatusUrl)
            {
                this.WritableReportUrl = writableReportUrl;
                this.ReadableReportUrl = readableReportUrl;
                this.WritableStatusUrl = writableStatusUrl;
            }

            /// <summary> Absolute url to which status updated are <see cref="PUT" />. </summary>
            [JsonProperty(PropertyName = "writableReportUrl", Required = Required.Always)]
            public Request WritableReportUrl { get; private set; }

            /// <summary>
            /// The read side of the report, which clients can fetch after the worker writes it.
            /// </summary>
            [JsonProperty(PropertyName = "readableReportUrl", Required = Required.Always)]
            public Request ReadableReportUrl { get; private set; }

            /// <summary> Absolute url to which status updated are <see cref="PUT" />. </summary>
            [JsonProperty(PropertyName = "writableStatusUrl", Required = Required.Always)]
            public Request WritableStatusUrl { get; private set; }
        }
    }
}
