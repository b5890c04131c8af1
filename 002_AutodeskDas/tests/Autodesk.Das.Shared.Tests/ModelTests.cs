/*
 * Unit tests for the shared model types. They cover the parsed id forms and their JSON string
 * form, a job's JSON round trip and placeholder resolution, activity settings read from JSON,
 * backend limit rules, and the WebSocket message wire names. Ids take the form owner.name followed
 * by +alias or !version. AliasId, VersionId, SimpleId and Name each refuse forms that CompositeId
 * accepts.
 */
using Autodesk.Das.Shared.Models;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Tests;

public class IdTests
{
    [Fact]
    public void IdsParsePrintAndTravelAsJsonStrings()
    {
        // Owner is the part before the dot, name the part between the dot and + or !, and label
        // the part after it.
        var id = CompositeId.Parse("acme.Box+prod");
        Assert.Equal(("acme", "Box", "prod"), (id.Owner, id.Name, id.Label));
        // An id serializes as a plain JSON string. "+3" and "!3" parse to unequal ids, so an alias
        // label and a version label stay distinct.
        Assert.Equal("\"Box!3\"", JsonConvert.SerializeObject(CompositeId.Parse("Box!3")));
        Assert.Equal(id, JsonConvert.DeserializeObject<CompositeId>("\"acme.Box+prod\""));
        Assert.NotEqual(CompositeId.Parse("Box+3"), CompositeId.Parse("Box!3"));

        // The two-argument Parse joins owner and the rest with a dot.
        Assert.Equal("me.app+prod", AliasId.Parse("me", "app+prod").ToString());
        Assert.True(AliasId.Parse("me.app+multiple").IsMultiple());
        // An empty string gives null rather than an exception.
        Assert.Null(AliasId.Parse(""));
        Assert.Equal(AliasId.Parse("acme.A+prod"), JsonConvert.DeserializeObject<AliasId>("\"acme.A+prod\""));
        Assert.Equal(24, JsonConvert.DeserializeObject<VersionId>("\"acme.Eng!24\"").Version);
        Assert.Equal("\"job1\"", JsonConvert.SerializeObject(SimpleId.Parse("job1")));
        // This compiles because a string converts to Name, and equal text gives equal names.
        Assert.True(new[] { new Name("a_1") }.Contains("a_1"));
    }

    /// <summary>
    /// An over-long owner, id, alias or version each gives its own length message, and a second dot
    /// cannot be parsed at all.
    /// </summary>
    [Theory]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa.Box+prod", "Owner length")]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", "Id length")]
    [InlineData("Box+aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", "Alias length")]
    [InlineData("Box!11111111111111111111111111111111111111111", "Version length")]
    [InlineData("a.b.c", "Cannot parse")]
    public void BadOrOverLongCompositeIdsAreRefused(string text, string message)
    {
        Assert.Contains(message, Assert.Throws<InputFormatterException>(() => CompositeId.Parse(text)).Message);
    }

    [Fact]
    public void NarrowerIdsRefuseWhatTheirFormsLack()
    {
        Assert.Throws<InputFormatterException>(() => AliasId.Parse("app+prod"));
        // TryParse returns false instead of throwing when the owner has 41 characters.
        Assert.False(AliasId.TryParse(new string('o', 41), "app+prod", out _));
        Assert.Throws<InputFormatterException>(() => VersionId.Parse("acme.Eng+1"));
        Assert.Throws<InputFormatterException>(() => SimpleId.Parse(new string('s', 41)));
        // A Name may not contain a space.
        Assert.Throws<InputFormatterException>(() => new Name("a b"));
    }
}

public class JobTests
{
    /// <summary>
    /// Every optional part is filled in, so the JSON round trip covers the engine, settings, bound
    /// arguments, status endpoints, limits and queue time.
    /// </summary>
    private static Job CreateJob() => new(SimpleId.Parse("job1"), AliasId.Parse("acme.A+prod"), ["run $out"],
        new Job.BoundDownloadableEngine(VersionId.Parse("acme.Eng_24!1"), new Uri("http://example.com/e"), "24"), null,
        new Dictionary<string, ISetting> { ["u"] = new UrlSetting(new Uri("http://example.com/u"), null, Verb.Get) }, null,
        new Dictionary<string, IBoundArgument> { ["out"] = new BoundXrefTreeArgument(new Uri("http://example.com/$out"), null, Verb.Put, null) },
        new Job.StatusEndPoints(new Request(new Uri("http://example.com/w")), new Request(new Uri("http://example.com/r")), new Request(new Uri("http://example.com/s"))),
        new BackendLimits(600), new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));

    [Fact]
    public void JobRoundTripsResolvesAndNamesItsEngine()
    {
        // Serialize, read back and serialize again must give the same text. The UTC queue time and
        // the UrlSetting type survive the trip.
        var job = Job.FromJson(CreateJob().ToJson());
        Assert.Equal(CreateJob().ToJson(), job.ToJson());
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), job.TimeQueued);
        Assert.IsType<UrlSetting>(job.Settings["u"]);
        // EngineName comes from "acme.Eng_24!1" as "Eng", without owner, version or the "_24"
        // part.
        Assert.Equal("Eng", job.EngineName);

        // Resolve replaces the placeholder in both the command line and the bound URLs: "run $out"
        // becomes "run r.zip".
        job.Resolve("$out", "r.zip");
        Assert.Equal(["run r.zip"], job.CommandLine);
        Assert.Equal(new Uri("http://example.com/r.zip"), ((BoundXrefTreeArgument)job.BoundArguments["out"]).Url);
    }

    [Fact]
    public void BoundReferencesKeepTheTree()
    {
        // Null gives null and an empty list gives an empty result. A reference tree is converted
        // level by level, keeping local name, zip path and the optional flag.
        Assert.Null(Job.GetBoundReferences(null));
        Assert.Empty(Job.GetBoundReferences([]));
        var leaf = new XrefTreeArgument(new Uri("http://example.com/leaf"), null, Verb.Get, "leaf", optional: true);
        var root = new XrefTreeArgument(new Uri("http://example.com/root"), null, Verb.Get, "root", [leaf], "z/root");
        var bound = Assert.Single(Job.GetBoundReferences([root]));
        Assert.Equal(("root", "z/root"), (bound.LocalName, bound.PathInZip));
        Assert.True(Assert.Single(bound.References).Optional);
    }

    [Fact]
    public void ActivitySettingsAreReadFromJson()
    {
        var activity = JsonConvert.DeserializeObject<Activity>("""
            { "engine": "acme.Eng+prod", "commandLine": ["a", "b"], "settings": { "s": { "value": "v", "isEnvironmentVariable": true }, "n": 1, "u": { "url": "http://example.com" } } }
            """);
        Assert.Equal(["a", "b"], activity.CommandLine);
        Assert.True(((StringSetting)activity.Settings["s"]).IsEnvironmentVariable);
        Assert.Equal("1", ((StringSetting)activity.Settings["n"]).Value);
        Assert.IsType<UrlSetting>(activity.Settings["u"]);
    }

    [Fact]
    public void BackendLimitsMergeCompareAndUpdate()
    {
        // A non-null value in the second limits overrides the first, and a null keeps the first.
        // Processing time stays 600, while size becomes 200 instead of 100.
        var merged = BackendLimits.Merge(new BackendLimits(600, 100), new BackendLimits(null, 200));
        Assert.Equal((600, 200), (merged.LimitProcessingTimeSec, merged.LimitTotalUncompressedAppsSizeInMB));
        Assert.True(BackendLimits.Merge(null, null).IsEmpty());
        // A processing time of 600 against 600 counts as a subset, but 300 does not.
        Assert.True(new BackendLimits(600).IsSubsetOf(merged));
        Assert.False(new BackendLimits(300).IsSubsetOf(merged));
        Assert.Throws<ArgumentNullException>(() => merged.IsSubsetOf(null));

        // Null or an unchanged value returns the same instance. 1200 gives a new object and leaves
        // the original's size at 200. 7200 is above the 3600 maximum and is accepted only with the
        // last flag true, and -1 throws even with it.
        Assert.Same(merged, merged.UpdateLimitProcessingTime(null, 3600, false));
        Assert.Same(merged, merged.UpdateLimitProcessingTime(600, 3600, false));
        Assert.Equal((1200, 200), (merged.UpdateLimitProcessingTime(1200, 3600, false).LimitProcessingTimeSec, merged.LimitTotalUncompressedAppsSizeInMB));
        Assert.Equal(7200, merged.UpdateLimitProcessingTime(7200, 3600, true).LimitProcessingTimeSec);
        Assert.Throws<ArgumentException>(() => merged.UpdateLimitProcessingTime(7200, 3600, false));
        Assert.Throws<ArgumentException>(() => merged.UpdateLimitProcessingTime(-1, 3600, true));
    }

    [Fact]
    public void MessagesAndFlagsUseTheirWireForms()
    {
        // PostWorkItemV2 is written as "post-workitem", and null fields such as headers are left
        // out. The V1 name "postWorkItem" is read as PostWorkItemV1, and a message without an
        // action is refused.
        var json = JsonConvert.SerializeObject(new WebSocketMessage<string>("c1", WebSocketActions.PostWorkItemV2, "d"));
        Assert.Equal("""{"conversationId":"c1","action":"post-workitem","data":"d"}""", json);
        var message = JsonConvert.DeserializeObject<WebSocketMessage<string>>("""{"action":"postWorkItem","data":"d","headers":{"h":"v"}}""");
        Assert.Equal((WebSocketActions.PostWorkItemV1, "v"), (message.Action, message.Headers["h"]));
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<WebSocketMessage<string>>("""{"data":"d"}"""));

        // The argument flips both checked flags: true turns them off, and false turns them on.
        var applied = FeatureFlagsPerNickname.GetDefaultFeatureFlags(true);
        Assert.False(applied.OpenNetwork || applied.Revit_RCW);
        var unapplied = FeatureFlagsPerNickname.GetDefaultFeatureFlags(false);
        Assert.True(unapplied.OpenNetwork && unapplied.Revit_RCW);
    }
}
