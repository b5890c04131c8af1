/*
 * End-to-end tests that start the real program as a child process and drive it over its WebSocket.
 * They post work items, read status and output replies, and check the files written to the
 * service's root folder. LocalServiceTests share one DefaultLocalService through an xUnit class
 * fixture, so each test uses its own job ids and activity ids. LocalServiceOptionsTests start a
 * new service in each test so they can pass command-line options. A successful job replies with
 * pending, inprogress, one notice per output, then a final status.
 */
using Newtonsoft.Json.Linq;

namespace Autodesk.Das.Local.Tests;

/// <summary>
/// Work items posted to the running program over its WebSocket, with the default options.
/// </summary>
public class LocalServiceTests : IClassFixture<DefaultLocalService>
{
    /// <summary>
    /// Every test in the class gets the same fixture object, typed here as the base class.
    /// </summary>
    private readonly LocalService service;

    public LocalServiceTests(DefaultLocalService service)
    {
        this.service = service;
        // Runs before each test because xUnit builds the class per test. Rewriting the input each
        // time keeps it at two lines and five words, the counts the summary check expects.
        File.WriteAllText(service.PathOf("in.txt"), "hello local world\nsecond line\n");
    }

    [Fact]
    public async Task PostedWorkItemRunsAndReportsItsOutputs()
    {
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "job1", "Local.Upper+prod", priority: 2));

        // The first reply is read on its own to check that the conversation id and the priority 2
        // are echoed back. It is the pending status, so it is put back in front before the rest is
        // compared.
        var first = await client.ReceiveAsync();
        Assert.Equal("c1", (string)first["conversationId"]);
        Assert.Equal(2, (int)first["priority"]);
        Assert.Equal(new[] { "Status:pending", "Status:inprogress", "OutputFileReady", "OutputJsonReady", "Status:success" },
            new[] { "Status:pending" }.Concat(await client.ReceiveUntilDoneAsync("job1")));
        // The Upper activity writes the upper-cased input to the file at the output URL.
        Assert.Equal("HELLO LOCAL WORLD\nSECOND LINE\n", File.ReadAllText(service.PathOf("job1.out.txt")));
    }

    [Fact]
    public async Task WorkItemWithoutIdGetsOneAndOutputsCarryTheirContent()
    {
        using var client = await service.ConnectAsync();
        // With a null id the data has no id key, so the service assigns one. The output URL is
        // built from null + ".out.txt", which gives just ".out.txt" in Root.
        await client.SendAsync(service.Post("c1", null, "Local.Upper+prod"));

        var pending = await client.ReceiveAsync();
        var id = (string)pending["data"]["id"];
        Assert.False(string.IsNullOrEmpty(id));
        // Skips the inprogress status.
        await client.ReceiveAsync();
        var file = await client.ReceiveAsync();
        Assert.Equal(new Uri(service.PathOf(".out.txt")), new Uri((string)file["data"]["url"]));
        Assert.Equal("output", (string)file["data"]["name"]);
        var json = await client.ReceiveAsync();
        // The summary output comes back inline as JSON: "hello local world\nsecond line\n" counts
        // 2 lines and 5 words.
        Assert.Equal(new JObject { ["lines"] = 2, ["words"] = 5 }, json["data"]["json"]);
        Assert.Equal(id, (string)json["data"]["id"]);
    }

    [Fact]
    public async Task BadMessagesGetErrorsAndTheConnectionStaysOpen()
    {
        using var client = await service.ConnectAsync();
        // An unknown activity gets an Error reply that still carries the posted job id.
        await client.SendAsync(service.Post("c1", "unknown1", "Local.Missing+prod"));
        var error = await client.ReceiveAsync();
        Assert.Equal("Error", (string)error["action"]);
        Assert.Equal("unknown1", (string)error["data"]["id"]);

        // Malformed JSON, a lower-case action and a cancel for an unknown job each get an Error.
        // The last post then shows the same socket still runs jobs.
        await client.SendAsync("{ not json");
        Assert.Equal("Error", (string)(await client.ReceiveAsync())["action"]);
        await client.SendAsync("""{ "action": "postWorkItem", "conversationId": "c1", "data": {} }""");
        Assert.Equal("Error", (string)(await client.ReceiveAsync())["action"]);
        await client.SendAsync(LocalService.Cancel("c1", "nosuchjob"));
        Assert.Equal("Error", (string)(await client.ReceiveAsync())["action"]);

        await client.SendAsync(service.Post("c1", "afterError", "Local.Upper+prod"));
        Assert.Equal("Status:success", (await client.ReceiveUntilDoneAsync("afterError")).Last());
    }

    [Fact]
    public async Task DuplicateIdIsRefused()
    {
        // The slow settings keep the first job running, so the second post with the same id meets
        // an active job.
        var activity = service.WriteEngineActivity("Local.SlowDuplicate+prod", LocalService.SlowSettings);
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "twice", activity));
        Assert.Equal("pending", (string)(await client.ReceiveAsync())["data"]["status"]);
        await client.SendAsync(service.Post("c1", "twice", activity));

        JObject reply;
        // Status replies from the first job may come before the Error, so every Status reply is
        // skipped.
        while ((reply = await client.ReceiveAsync())["action"].ToString() == "Status")
        {
        }
        Assert.Equal("Error", (string)reply["action"]);
        // Without this cancel the slow job would keep running in the service the other tests
        // share.
        await client.SendAsync(LocalService.Cancel("c1", "twice"));
        Assert.Equal("Status:cancelled", (await client.ReceiveUntilDoneAsync("twice")).Last());
    }

    [Fact]
    public async Task CancellingARunningJobStopsIt()
    {
        var activity = service.WriteEngineActivity("Local.Slow+prod", LocalService.SlowSettings);
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "slow1", activity));
        Assert.Equal("pending", (string)(await client.ReceiveAsync())["data"]["status"]);
        Assert.Equal("inprogress", (string)(await client.ReceiveAsync())["data"]["status"]);

        await client.SendAsync(LocalService.Cancel("c1", "slow1"));
        // After the cancel only the final cancelled status arrives, and the engine never writes
        // the output file.
        Assert.Equal(new[] { "Status:cancelled" }, await client.ReceiveUntilDoneAsync("slow1"));
        Assert.False(File.Exists(service.PathOf("slow1.out.txt")));
    }

    [Fact]
    public async Task EngineFailureFailsTheInstructions()
    {
        using var client = await service.ConnectAsync();
        // missing.txt is never created, so the engine run fails and the job ends as
        // failedInstructions.
        await client.SendAsync(service.Post("c1", "noinput", "Local.Upper+prod", input: "missing.txt"));
        Assert.Equal("Status:failedInstructions", (await client.ReceiveUntilDoneAsync("noinput")).Last());
    }

    [Fact]
    public async Task MissingOutputFailsTheUpload()
    {
        // The command only echoes and writes no file, yet output is required, so the job ends as
        // failedUpload. Here commandLine is a JSON array, not a single string.
        var activity = service.WriteActivity("Local.Silent+prod", """
            { "id": "Local.Silent+prod", "engine": "Local.Engine+prod", "commandLine": ["echo $(args[input].path)"],
              "parameters": { "input": { "verb": "get" }, "output": { "verb": "put", "required": true }, "summary": { "verb": "put" } } }
            """);
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "silent", activity));
        Assert.Equal(new[] { "Status:pending", "Status:inprogress", "Status:failedUpload" }, await client.ReceiveUntilDoneAsync("silent"));
    }
}

/// <summary>
/// The program started with other options.
/// </summary>
public class LocalServiceOptionsTests
{
    [Fact]
    public async Task JobRunningLongerThanJobTimeoutIsStopped()
    {
        // A one-second JobTimeout is far shorter than the slow engine's delay, so the job ends as
        // failedLimitProcessingTime.
        using var service = new LocalService("--JobTimeout", "00:00:01");
        var activity = service.WriteEngineActivity("Local.Slow+prod", LocalService.SlowSettings);
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "late", activity));
        Assert.Equal("Status:failedLimitProcessingTime", (await client.ReceiveUntilDoneAsync("late")).Last());
    }

    [Fact]
    public async Task PrioritySchedulingStartsTheHigherPriorityWaitingJobFirst()
    {
        // With one slot, blocker takes it while low and high wait. After all three pending
        // replies, blocker is cancelled and the order in which the other two start is recorded.
        using var service = new LocalService("--MaxParallelism", "1", "--PrioritySchedulingFlag", "true");
        File.WriteAllText(service.PathOf("in.txt"), "text\n");
        var slow = service.WriteEngineActivity("Local.Slow+prod", LocalService.SlowSettings);
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "blocker", slow));
        await client.SendAsync(service.Post("c1", "low", "Local.Upper+prod", priority: 0));
        await client.SendAsync(service.Post("c1", "high", "Local.Upper+prod", priority: 2));

        var started = new List<string>();
        var pending = 0;
        while (!started.Contains("high") || !started.Contains("low"))
        {
            var reply = await client.ReceiveAsync();
            var status = (string)reply["data"]["status"];
            // The cancel is sent exactly once, when the pending count reaches 3. That means both
            // waiting jobs are queued before the slot frees.
            if (status == "pending" && ++pending == 3)
            {
                await client.SendAsync(LocalService.Cancel("c1", "blocker"));
            }
            if (status == "inprogress")
            {
                started.Add((string)reply["data"]["id"]);
            }
        }
        // high (priority 2) must start before low (priority 0), although low was posted first. On
        // failure the message shows the start order.
        Assert.True(started.IndexOf("high") < started.IndexOf("low"), string.Join(",", started));
    }

    [Fact]
    public async Task ApiKeyIsRequiredOnEveryMessage()
    {
        // The x-api-key header is checked on each message: a missing or wrong key gets Error, and
        // the matching key lets the job run.
        using var service = new LocalService("--ApiKey", "secret");
        File.WriteAllText(service.PathOf("in.txt"), "text\n");
        using var client = await service.ConnectAsync();
        await client.SendAsync(service.Post("c1", "nokey", "Local.Upper+prod"));
        Assert.Equal("Error", (string)(await client.ReceiveAsync())["action"]);
        await client.SendAsync(service.Post("c1", "wrongkey", "Local.Upper+prod", headers: new JObject { ["x-api-key"] = "guess" }));
        Assert.Equal("Error", (string)(await client.ReceiveAsync())["action"]);

        await client.SendAsync(service.Post("c1", "withkey", "Local.Upper+prod", headers: new JObject { ["x-api-key"] = "secret" }));
        Assert.Equal("Status:success", (await client.ReceiveUntilDoneAsync("withkey")).Last());
    }

    [Fact]
    public async Task ClosedClientsJobsAreCancelled()
    {
        using var service = new LocalService("--AutoWorkItemCancellation", "true");
        File.WriteAllText(service.PathOf("in.txt"), "text\n");
        var slow = service.WriteEngineActivity("Local.Slow+prod", LocalService.SlowSettings);
        using (var first = await service.ConnectAsync())
        {
            await first.SendAsync(service.Post("c1", "orphan", slow));
            // Skips the pending status.
            await first.ReceiveAsync();
            Assert.Equal("inprogress", (string)(await first.ReceiveAsync())["data"]["status"]);
            await first.CloseAsync();
        }

        // The id is free again once the closed client's job is cancelled.
        using var second = await service.ConnectAsync();
        var deadline = DateTime.UtcNow + LocalService.Patience;
        JObject reply;
        // The cancel after the close does not happen at once. So the same id is posted again until
        // it is no longer refused, or until Patience runs out.
        do
        {
            await second.SendAsync(service.Post("c2", "orphan", "Local.Upper+prod"));
            reply = await second.ReceiveAsync();
        }
        while ((string)reply["action"] == "Error" && DateTime.UtcNow < deadline);
        Assert.Equal("pending", (string)reply["data"]["status"]);
    }

    [Fact]
    public void ProgramEndsAfterIdleTimeoutAndCleansUp()
    {
        // With a one-second idle timeout and no client connected, the process must exit on its own
        // and delete its jobs folder.
        using var service = new LocalService("--IdleTimeout", "00:00:01");
        Assert.True(service.Process.WaitForExit(LocalService.Patience));
        Assert.False(Directory.Exists(service.JobsFolder));
    }
}
