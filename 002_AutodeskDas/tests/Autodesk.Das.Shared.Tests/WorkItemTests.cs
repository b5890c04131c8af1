/*
 * Tests how work items are read from JSON, how their signatures and arguments are checked, how
 * parameterized argument URLs are rewritten, and how work item status and statistics report
 * results. Work items are built by serializing anonymous argument objects into a JSON document and
 * deserializing it, with optional signatures made by a key pair shared across the tests. The
 * status tests check the done and failed flags and cancel serialization, and use a logger that
 * keeps messages in a list so warnings can be asserted.
 */
using System.Security.Cryptography;
using System.Text;
using Autodesk.Das.Shared.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Das.Shared.Tests;

public class WorkItemTests
{
    /// <summary>
    /// One key pair serves every test, so signatures made by Sign verify only against PublicKey
    /// built from the same key.
    /// </summary>
    private static readonly RSA Key = RSA.Create(2048);
    /// <summary>
    /// Exporting with false gives only the public exponent and modulus.
    /// </summary>
    private static readonly PublicKey PublicKey = new(Key.ExportParameters(false).Exponent, Key.ExportParameters(false).Modulus);

    /// <summary>
    /// Signs the UTF-16 bytes of the text with SHA-256 and PKCS#1 v1.5 padding and returns Base64.
    /// </summary>
    private static string Sign(string text) =>
        Convert.ToBase64String(Key.SignData(Encoding.Unicode.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

    /// <summary>
    /// With no activity signature the work item has no signatures at all; otherwise it holds that
    /// value plus one base URL signed over its own text.
    /// </summary>
    private static WorkItem Read(object arguments, string activitySignature = null, string baseUrl = "https://example.com/a/")
    {
        var signatures = activitySignature == null ? null : new JObject
        {
            ["activityId"] = activitySignature,
            ["baseUrls"] = new JArray(new JObject { ["url"] = baseUrl, ["signature"] = Sign(baseUrl) }),
        };
        var json = new JObject { ["activityId"] = "acme.A+prod", ["arguments"] = JObject.FromObject(arguments), ["signatures"] = signatures };
        // Going through a JSON string lets WorkItem's own deserialization decide each argument's
        // type.
        return JsonConvert.DeserializeObject<WorkItem>(json.ToString());
    }

    [Fact]
    public void SignaturesCoverTheActivityAndTheArgumentUrls()
    {
        var inside = new { input = new { url = "https://example.com/a/in.txt" }, text = "t" };
        // Without a key unsigned items pass; with a key the signature must be over the exact fixed
        // activity id.
        Read(inside).VerifySignatures(null);
        Read(inside, Sign("acme.A+prod")).VerifySignatures(PublicKey);

        // A key with no signatures is rejected, naming Signatures.ActivityId.
        Assert.Equal("Signatures.ActivityId", Assert.Throws<ArgumentException>(() => Read(inside).VerifySignatures(PublicKey)).ParamName);
        Assert.Contains("Invalid ActivityId", Assert.Throws<ArgumentException>(() => Read(inside, Sign("acme.B+prod")).VerifySignatures(PublicKey)).Message);
        // An argument URL outside the signed base URL is rejected.
        Assert.Throws<ArgumentException>(() => Read(new { input = new { url = "https://other.example.com/in.txt" } }, Sign("acme.A+prod")).VerifySignatures(PublicKey));
        // Text that is not Base64 surfaces as a FormatException wrapped in the ArgumentException.
        Assert.IsType<FormatException>(Assert.Throws<ArgumentException>(() => Read(inside, "%%").VerifySignatures(PublicKey)).InnerException);
    }

    [Fact]
    public void ArgumentsAreValidated()
    {
        var flags = FeatureFlagsPerNickname.GetDefaultFeatureFlags(true);
        Read(new { onProgress = new { url = "https://example.com/p", verb = "post" }, adskDebug = """{"uploadJobFolder":"True"}""" }).ValidateArguments(flags);
        Read(new { adsk3LeggedToken = "token" }).ValidateArguments(FeatureFlagsPerNickname.GetDefaultFeatureFlags(false));

        Assert.Throws<ArgumentException>(() => Read(new { onComplete = new { url = "https://example.com/p" } }).ValidateArguments(flags));
        Assert.Throws<ArgumentException>(() => Read(new { adsk3LeggedToken = "token" }).ValidateArguments(flags));
        // A debug option that is neither true nor false is rejected.
        Assert.Throws<ArgumentException>(() => Read(new { adskDebug = """{"uploadJobFolder":"maybe"}""" }).ValidateArguments(flags));
    }

    [Fact]
    public void ParameterizedUrisAreResolved()
    {
        var workItem = Read(new { input = new { url = "https://example.com/{bucket}/in.txt", localName = "in.txt", verb = "head" }, text = "t" });
        // The resolver receives each URL argument and returns its new URL text; local name and
        // verb stay, and string arguments are untouched.
        workItem.ResolveParameterizedUris(x => x.Url.OriginalString.Replace("{bucket}", "b1"));

        var input = (XrefTreeArgument)workItem.Arguments["input"];
        Assert.Equal((new Uri("https://example.com/b1/in.txt"), "in.txt", Verb.Head), (input.Url, input.LocalName, input.Verb));
        Assert.Equal("t", ((StringArgument)workItem.Arguments["text"]).Value);
        Assert.Throws<ArgumentException>(() => workItem.ResolveParameterizedUris(null));
    }
}

public class WorkItemStatusTests
{
    /// <summary>
    /// Prefixes each message with its level so tests can pick warnings with StartsWith.
    /// </summary>
    private class ListLogger : ILogger
    {
        public List<string> Messages = new();
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
            Messages.Add(logLevel + " " + formatter(state, exception));
    }

    [Fact]
    public void StatusTellsDoneAndFailedAndCanBeCancelled()
    {
        Assert.True(new WorkItemStatus(null, Status.Success, null, null).IsDone);
        Assert.False(new WorkItemStatus(null, Status.InProgress, null, null).IsDone);
        // Cancelled counts as failed alongside the four failure statuses.
        foreach (var failed in new[] { Status.Failed, Status.Cancelled, Status.FailedDownload, Status.FailedInstructions, Status.FailedUpload })
        {
            Assert.True(new WorkItemStatus(null, failed, null, null).IsFailed);
        }
        Assert.False(new WorkItemStatus(null, Status.Success, null, null).IsFailed);

        var status = JsonConvert.DeserializeObject<WorkItemStatus>("""{ "id": "job1", "status": "inprogress", "progress": "50%" }""");
        status.Cancel();
        // After Cancel, only status and id are written; progress is dropped.
        Assert.Equal("""{"status":"cancelled","id":"job1"}""", JsonConvert.SerializeObject(status));
    }

    [Fact]
    public void StatisticsGiveStageDurations()
    {
        var queued = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // With stamps at 0, 10, 15, 45 and 50 seconds the expected figures are queue 10,
        // downloading 5, uploading 5 and processing 40, with byte counts passed through.
        var stats = new WorkItemStatus.Statistics(queued, queued.AddSeconds(10), queued.AddSeconds(15), queued.AddSeconds(45), queued.AddSeconds(50), 100, 200);
        var logger = new ListLogger();
        var figures = stats.GetStatistics(logger, "job1");
        Assert.Equal((10, 5, 5, 40, 100, 200), (figures["QueueTime"], figures["DownloadingTime"], figures["UploadingTime"], figures["ProcessingTime"], figures["DownloadedBytes"], figures["UploadedBytes"]));
        Assert.Empty(logger.Messages);

        // With only a queued time, every figure is 0 and a warning names the job.
        var unfinished = new WorkItemStatus.Statistics(queued);
        Assert.All(unfinished.GetStatistics(logger, "job2").Values, value => Assert.Equal(0, value));
        Assert.Contains(logger.Messages, m => m.StartsWith("Warning") && m.Contains("job2"));
        // Once finished at +7 seconds, queue time reads 7.
        unfinished.UpdateTimeFinished(queued.AddSeconds(7));
        Assert.Equal(7, unfinished.GetStatistics(logger, "job2")["QueueTime"]);
    }

    [Fact]
    public void NormalizeClearsUnsetTimes()
    {
        var queued = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var stats = new WorkItemStatus.Statistics(queued, DateTime.MinValue, queued, DateTime.MinValue, null);
        // MinValue times become null, real times stay and null stays null.
        stats.Normalize();
        Assert.Equal((null, queued, null, null), (stats.TimeDownloadStarted, stats.TimeInstructionsStarted, stats.TimeInstructionsEnded, stats.TimeUploadEnded));
    }
}
