using Autodesk.Das.Shared.Models;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.V1.Tests;

public class ModelTests
{
    private const string ActivityJson = """
        { "id": "acme.Upper+prod", "engine": "acme.Engine+prod", "commandLine": "run $(args[input].path)",
          "parameters": { "input": { "verb": "get", "required": true } },
          "settings": { "script": { "value": "s", "isEnvironmentVariable": true }, "template": { "url": "http://example.com/t" }, "plain": 5 } }
        """;

    [Fact]
    public void ActivityReadsItsCommandLineAsStringOrArrayAndItsSettings()
    {
        var activity = JsonConvert.DeserializeObject<Activity>(ActivityJson);
        Assert.Equal(new[] { "run $(args[input].path)" }, activity.CommandLine);
        Assert.True(activity.Parameters["input"].Required);
        var script = Assert.IsType<StringSetting>(activity.Settings["script"]);
        Assert.True(script.IsEnvironmentVariable);
        Assert.Equal(new Uri("http://example.com/t"), Assert.IsType<UrlSetting>(activity.Settings["template"]).Url);
        Assert.Equal("5", Assert.IsType<StringSetting>(activity.Settings["plain"]).Value);

        var json = JsonConvert.SerializeObject(activity);
        Assert.Contains("\"commandLine\":[\"run $(args[input].path)\"]", json);
        Assert.Equal(new[] { "a", "b" }, JsonConvert.DeserializeObject<Activity>(json.Replace("[\"run $(args[input].path)\"]", "[\"a\",\"b\"]")).CommandLine);
        Assert.Equal("acme.Upper+prod", new Activity(activity).Id.ToString());
        Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<Activity>(ActivityJson.Replace("\"run $(args[input].path)\"", "5")));
    }

    [Fact]
    public void CodeChecksItsIdAndVersion()
    {
        Assert.Throws<InputFormatterException>(() => new Activity("not an id", null, null, null, new[] { "x" }));
        var activity = new Activity("", null, null, null, new[] { "x" });
        Assert.Null(activity.Id);
        activity.ValidateContainIdAndVersion();
        activity.AddIdAndVersion(CompositeId.Parse("acme.A+prod"), 2);
        activity.ValidateContainIdAndVersion(containId: true, containVersion: true);
        Assert.Equal("version", Assert.Throws<ArgumentException>(() => activity.ValidateContainIdAndVersion(containId: true)).ParamName);
        Assert.Equal("id", Assert.Throws<ArgumentException>(() => activity.ValidateContainIdAndVersion(containVersion: true)).ParamName);
        Assert.Throws<ArgumentException>(() => activity.ValidateIdIsNull());
        activity.EnsureIdAndVersionAreNull();
        activity.ValidateIdIsNull();
    }

    [Fact]
    public void ArgumentsAreReadByTheirShape()
    {
        var args = JsonConvert.DeserializeObject<Dictionary<string, IArgument>>(
            """{ "a": { "url": "http://example.com/a", "verb": "put", "references": [ { "url": "http://example.com/r" } ] }, "b": { "value": "v" }, "c": "bare" }""");
        var xref = Assert.IsType<XrefTreeArgument>(args["a"]);
        Assert.Equal(Verb.Put, xref.Verb);
        Assert.Single(xref.References);
        Assert.Equal("v", Assert.IsType<StringArgument>(args["b"]).Value);
        Assert.Equal("bare", Assert.IsType<StringArgument>(args["c"]).Value);
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<IArgument>("{ \"other\": 1 }"));
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<IArgument>("5"));
        Assert.Equal("\"bare\"", JsonConvert.SerializeObject(args["c"]));

        var bound = JsonConvert.DeserializeObject<Dictionary<string, IBoundArgument>>(
            """{ "a": { "url": "http://example.com/a", "zip": true }, "b": { "x": 1 }, "c": "bare" }""");
        Assert.True(Assert.IsType<BoundXrefTreeArgument>(bound["a"]).Zip);
        Assert.Contains("\"x\": 1", Assert.IsType<StringArgument>(bound["b"]).Value);
        Assert.Equal("bare", Assert.IsType<StringArgument>(bound["c"]).Value);
    }

    [Fact]
    public void JobRoundTripsAndResolvesTokens()
    {
        var job = new Job(SimpleId.Parse("job1"), AliasId.Parse("acme.A+prod"), new[] { "run -o $out" },
            new Job.BoundDownloadableEngine(VersionId.Parse("acme.Eng!1"), new Uri("http://example.com/e"), "1.0"),
            new Dictionary<string, ISetting> { ["s"] = new StringSetting("v") },
            new[] { new Job.BoundDownloadable(VersionId.Parse("acme.App!2"), new Uri("http://example.com/app"), "etag") },
            new Dictionary<string, IBoundArgument>
            {
                ["out"] = new BoundXrefTreeArgument(new Uri("http://example.com/$out"), new Header { ["h"] = "$out" }, Verb.Put, "r.zip"),
                ["text"] = new StringArgument("$out"),
            },
            new Job.StatusEndPoints(new Request(new Uri("http://example.com/w")), new Request(new Uri("http://example.com/r")), new Request(new Uri("http://example.com/s"), verb: Verb.Put)),
            new BackendLimits(limitProcessingTimeSec: 60));

        var copy = Job.FromJson(job.ToJson());
        Assert.Equal(job.ToJson(), copy.ToJson());
        Assert.Equal("v", ((StringSetting)copy.Settings["s"]).Value);

        copy.Resolve("$out", "r.zip");
        Assert.Equal(new[] { "run -o r.zip" }, copy.CommandLine);
        var output = (BoundXrefTreeArgument)copy.BoundArguments["out"];
        Assert.Equal(new Uri("http://example.com/r.zip"), output.Url);
        Assert.Equal("r.zip", output.Headers["h"]);
        Assert.Equal("r.zip", ((StringArgument)copy.BoundArguments["text"]).Value);
        Assert.Throws<JsonSerializationException>(() => Job.FromJson(job.ToJson().Replace("\"quotas\"", "\"other\"")));
    }

    [Fact]
    public void BoundReferencesKeepTheTree()
    {
        Assert.Null(Job.GetBoundReferences(null));
        var leaf = new XrefTreeArgument(new Uri("http://example.com/leaf"), null, Verb.Get, "leaf.txt", pathInZip: "z/leaf.txt", optional: true);
        var root = new XrefTreeArgument(new Uri("http://example.com/root"), null, Verb.Head, "root.txt", new[] { leaf });

        var bound = Assert.Single(Job.GetBoundReferences(new[] { root }));
        Assert.Equal((Verb.Head, "root.txt"), (bound.Verb, bound.LocalName));
        var child = Assert.Single(bound.References);
        Assert.Equal(("z/leaf.txt", true, false), (child.PathInZip, child.Optional, child.Zip));
        Assert.Null(child.References);
    }

    [Fact]
    public void BackendLimitsMergeCompareAndUpdate()
    {
        var original = new BackendLimits(limitDownloads: 5, limitUploads: 2);
        var merged = BackendLimits.Merge(original, new BackendLimits(limitDownloads: 10));
        Assert.Equal((10, 2), (merged.LimitDownloads, merged.LimitUploads));
        Assert.True(BackendLimits.Merge(null, null).IsEmpty());

        Assert.True(new BackendLimits(limitDownloads: 5).IsSubsetOf(original));
        Assert.False(new BackendLimits(limitDownloads: 6).IsSubsetOf(original));
        Assert.Throws<ArgumentNullException>(() => original.IsSubsetOf(null));

        Assert.Same(original, original.UpdateLimitProcessTime(null, 3600, false));
        Assert.Equal(600, original.UpdateLimitProcessTime(600, 3600, false).LimitProcessingTimeSec);
        Assert.Equal(7200, original.UpdateLimitProcessTime(7200, 3600, true).LimitProcessingTimeSec);
        Assert.Throws<ArgumentException>(() => original.UpdateLimitProcessTime(7200, 3600, false));
        Assert.Throws<ArgumentException>(() => original.UpdateLimitProcessTime(0, 3600, true));
    }

    [Fact]
    public async Task UploadParametersKeepExtraFieldsAndBuildTheForm()
    {
        var parameters = JsonConvert.DeserializeObject<UploadAppBundleParameters>("""
            { "endpointURL": "https://bucket.example.com", "formData": { "key": "k", "policy": "p", "x-amz-signature": "s",
              "x-amz-credential": "c", "x-amz-algorithm": "AWS4-HMAC-SHA256", "x-amz-date": "d", "x-amz-meta-extra": "e" } }
            """);
        Assert.Equal("e", parameters.FormData.AdditionalParameters["x-amz-meta-extra"]);
        Assert.Contains("\"x-amz-meta-extra\":\"e\"", JsonConvert.SerializeObject(parameters));
        Assert.DoesNotContain("content-type", JsonConvert.SerializeObject(parameters));

        var form = parameters.FormData.ToMultipartFormDataContent();
        var parts = new Dictionary<string, string>();
        foreach (var part in form)
        {
            parts.Add(part.Headers.ContentDisposition.Name.Trim('"'), await part.ReadAsStringAsync());
        }
        Assert.Equal(7, parts.Count);
        Assert.Equal("k", parts["key"]);
        Assert.Equal("e", parts["x-amz-meta-extra"]);
    }
}
