/*
 * Describes a queued job as Newtonsoft JSON: the activity alias it runs, its own id and command
 * line, the bound engine or engines and apps with their download URLs, settings, bound arguments,
 * status endpoints, quotas and queue time. FromJson and ToJson round-trip the whole object.
 * Resolve substitutes a token across the command line and every bound argument, changing the job
 * in place. GetBoundReferences turns a tree of reference arguments into the bound form by
 * recursing into children, and nested types carry the download and status-endpoint details.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models;

[JsonObject(MemberSerialization.OptIn)]
public class Job
{
    public Job(SimpleId id, AliasId activityId, string[] commandLine, BoundDownloadableEngine engine, IReadOnlyCollection<BoundDownloadableEngine>? engines, IReadOnlyDictionary<string, ISetting>? settings, IReadOnlyCollection<BoundDownloadable>? apps, IReadOnlyDictionary<string, IBoundArgument> boundArguments, StatusEndPoints status, BackendLimits quotas, DateTime timeQueued)
    {
        ActivityId = activityId;
        Id = id;
        CommandLine = commandLine;
        Engine = engine;
        Engines = engines;
        Settings = settings;
        Apps = apps;
        BoundArguments = boundArguments;
        Status = status;
        Quotas = quotas;
        TimeQueued = timeQueued;
    }

    [JsonProperty(PropertyName = "commandLine", Required = Required.Always)]
    public string[] CommandLine { get; private set; }

    [JsonProperty(PropertyName = "settings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public IReadOnlyDictionary<string, ISetting>? Settings { get; init; }

    [JsonProperty(PropertyName = "id", Required = Required.Always)]
    public SimpleId Id { get; init; }

    [JsonProperty(PropertyName = "activityId", Required = Required.Always)]
    public AliasId ActivityId { get; init; }

    [JsonProperty(PropertyName = "engine", Required = Required.Always)]
    public BoundDownloadableEngine Engine { get; init; }

    [JsonProperty(PropertyName = "engines", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public IReadOnlyCollection<BoundDownloadableEngine>? Engines { get; init; }

    [JsonProperty(PropertyName = "apps", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public IReadOnlyCollection<BoundDownloadable>? Apps { get; init; }

    [JsonProperty(PropertyName = "status", Required = Required.Always)]
    public StatusEndPoints Status { get; init; }

    [JsonProperty(PropertyName = "boundArguments", Required = Required.Always)]
    public IReadOnlyDictionary<string, IBoundArgument> BoundArguments { get; private set; }

    /// <summary>
    /// Required.Always makes Newtonsoft reject a missing or null quotas value when reading and
    /// writing, despite the nullable type.
    /// </summary>
    [JsonProperty(PropertyName = "quotas", Required = Required.Always)]
    public BackendLimits? Quotas { get; init; }

    /// <summary>
    /// DateTime's type converter turns the empty default into DateTime.MinValue, so an unset queue
    /// time is left out of the JSON.
    /// </summary>
    [JsonProperty(PropertyName = "timeQueued", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
    [DefaultValue(typeof(DateTime), "")]
    public DateTime TimeQueued { get; init; }

    /// <summary>
    /// Text of the engine id's name before the first underscore, or the whole name when there is
    /// none; example: "AppX_2" gives "AppX". Null when Engine is null.
    /// </summary>
    public string EngineName => Engine?.Id.Name.Split("_", StringSplitOptions.None)[0]!;

    public static IReadOnlyCollection<BoundXrefTreeArgument>? GetBoundReferences(IReadOnlyCollection<XrefTreeArgument>? references)
    {
        if (references == null)
        {
            return null;
        }
        List<BoundXrefTreeArgument> retVal = new();
        // The lambda walks one level only; deeper levels come from the recursive
        // GetBoundReferences call for each child's references.
        var Traverse = new Action<IReadOnlyCollection<XrefTreeArgument>>((inRefs) =>
        {
            foreach (var reference in inRefs)
            {
                // Copies the reference's own fields and passes false, false and null for the
                // remaining constructor arguments. Null input returns null, and an empty
                // collection returns an empty list.
                retVal.Add(
                    new(
                        reference.Url,
                        reference.Headers,
                        reference.Verb,
                        reference.LocalName,
                        GetBoundReferences(reference.References),
                        reference.PathInZip,
                        reference.Optional,
                        false,
                        false,
                        null));
            }
        });
        Traverse(references);
        return retVal;
    }

    public static Job FromJson(string json)
    {
        // Missing Required.Always properties make Newtonsoft throw; a JSON null literal comes back
        // as null despite the non-null return type.
        return JsonConvert.DeserializeObject<Job>(json)!;
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    public void Resolve(string token, string value)
    {
        // Rebuilds the argument dictionary from each argument's own Resolve result, then replaces
        // every occurrence of the token in each command-line entry. These two members have private
        // setters rather than init, which lets this method replace them. Repeated calls build on
        // earlier substitutions.
        BoundArguments = BoundArguments.ToDictionary(a => a.Key, a => a.Value.Resolve(token, value));
        CommandLine = CommandLine.Select(command => command.Replace(token, value)).ToArray();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class BoundDownloadable
    {
        public BoundDownloadable(VersionId id, Uri url, string? eTag = null)
        {
            Id = id;
            Url = url;
            ETag = eTag;
        }

        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public VersionId Id { get; init; }

        [JsonProperty(PropertyName = "url", Required = Required.Always)]
        public Uri Url { get; init; }

        [JsonProperty(PropertyName = "eTag", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? ETag { get; init; }

        /// <summary>
        /// Path has no JsonProperty, so opt-in serialization leaves it out of the JSON; it is the
        /// only publicly settable member.
        /// </summary>
        public string? Path { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class BoundDownloadableEngine : BoundDownloadable
    {
        /// <summary>
        /// The base call passes no ETag, so engines built here carry none.
        /// </summary>
        public BoundDownloadableEngine(VersionId id, Uri url, string? productVersion) : base(id, url)
        {
            ProductVersion = productVersion;
        }

        [JsonProperty(PropertyName = "productVersion", Required = Required.Always)]
        public string? ProductVersion { get; init; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StatusEndPoints
    {
        public StatusEndPoints(Request writableReportUrl, Request readableReportUrl, Request writableStatusUrl)
        {
            WritableReportUrl = writableReportUrl;
            ReadableReportUrl = readableReportUrl;
            WritableStatusUrl = writableStatusUrl;
        }

        [JsonProperty(PropertyName = "writableReportUrl", Required = Required.Always)]
        public Request WritableReportUrl { get; init; }

        [JsonProperty(PropertyName = "readableReportUrl", Required = Required.Always)]
        public Request ReadableReportUrl { get; init; }

        [JsonProperty(PropertyName = "writableStatusUrl", Required = Required.Always)]
        public Request WritableStatusUrl { get; init; }
    }
}
