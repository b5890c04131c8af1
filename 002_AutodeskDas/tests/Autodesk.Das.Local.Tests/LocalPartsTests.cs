/*
 * Unit tests for three parts of the local program, used without starting it. The first is the
 * factory that turns WebSocket text into typed messages. The second is the per-job object that
 * expands $(...) variables into paths and files inside its working folder. The third is the runner
 * that starts a shell command and streams its output lines. Each test class creates a temporary
 * folder in a field initializer and deletes it in Dispose; xUnit builds a new instance for each
 * test. The runner tests read /proc, so they need a Linux host.
 */
using Autodesk.Das.Shared.Models;
using Das.Local.PAL;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace Autodesk.Das.Local.Tests;

public class WebSocketMessageFactoryTests
{
    [Fact]
    public void PostAndCancelAreReadAsTheirMessages()
    {
        // The action string decides the data type. PostWorkItem gives a WorkItem message whose
        // arguments are read as typed XrefTreeArgument objects, and its priority and headers are
        // kept.
        var post = Assert.IsType<WebSocketMessage<WorkItem>>(WebSocketMessageFactory.Deserialize(
            """
            { "action": "PostWorkItem", "conversationId": "c1", "priority": 2, "headers": { "x-api-key": "k" },
              "data": { "id": "job1", "activityId": "Local.Upper+prod", "arguments": { "input": { "url": "file:///tmp/in.txt" } } } }
            """));
        Assert.Equal(2, post.Priority);
        Assert.Equal("k", post.Headers["x-api-key"]);
        Assert.Equal("Local.Upper+prod", post.Data.ActivityId.ToString());
        Assert.IsType<XrefTreeArgument>(post.Data.Arguments["input"]);

        // A cancel carries only a job id. Its priority is dropped when it is read, so it is null
        // and leaves no priority key when the message is turned back into text.
        var cancel = Assert.IsType<WebSocketMessage<SimpleId>>(WebSocketMessageFactory.Deserialize(
            """{ "action": "CancelWorkItem", "conversationId": "c1", "priority": 2, "data": "job1" }"""));
        Assert.Null(cancel.Priority);
        Assert.Equal("job1", cancel.Data.ToString());
        Assert.DoesNotContain("priority", cancel.ToString());
    }

    /// <summary>
    /// Three refused inputs: a lower-case action name, a missing action, and a JSON array where an
    /// object is expected.
    /// </summary>
    [Theory]
    [InlineData("""{ "action": "postWorkItem", "conversationId": "c1", "data": {} }""")]
    [InlineData("""{ "conversationId": "c1", "data": "job1" }""")]
    [InlineData("""[ "CancelWorkItem" ]""")]
    public void OtherActionsAndShapesAreRefused(string json)
    {
        Assert.Throws<JsonSerializationException>(() => WebSocketMessageFactory.Deserialize(json));
    }
}

public class LocalJobTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("das-localjob-").FullName;

    /// <summary>
    /// Builds a job with one of each kind of $(...) source: a file argument, a text argument that
    /// refers to it, a text setting that refers to the engine folder, and a URL setting.
    /// </summary>
    private LocalJob CreateJob()
    {
        var options = new JobControllerOptions { JobsRootFolder = root, EngineFolder = "/opt/engine" };
        var arguments = new Dictionary<string, IBoundArgument>
        {
            ["input_rvtFile"] = new BoundXrefTreeArgument(new Uri("file:///data/model.rvt"), null, Verb.Get, null),
            ["params"] = new StringArgument("name=$(args[input_rvtFile].path)"),
        };
        var settings = new Dictionary<string, ISetting>
        {
            ["script_scr"] = new StringSetting("run $(engine.path)"),
            ["template"] = new UrlSetting(new Uri("file:///data/template.rte"), null, Verb.Get),
        };
        var job = new Job(SimpleId.Parse("job1"), AliasId.Parse("Local.Upper+prod"), ["x"], null, null, settings, null, arguments, null, null, DateTime.UtcNow);
        return new LocalJob("c1", job, null, 1, options, NullLogger.Instance);
    }

    [Fact]
    public void VariablesExpandToFilesAndPaths()
    {
        var job = CreateJob();
        Assert.Equal(Path.Combine(root, "job1"), job.WorkingFolder);
        // File URLs expand to their local path. engine.path gets a trailing separator, so
        // "/opt/engine" becomes "/opt/engine/" and a file name can follow it directly.
        Assert.Equal("/data/model.rvt /opt/engine/", job.ExpandVariables("$(args[input_rvtFile].path) $(engine.path)"));
        Assert.Equal("/data/template.rte", job.ExpandVariables("$(settings[template].path)"));

        // Text arguments and settings become files named by a shared counter, their extension
        // taken from the name after its last underscore, their content expanded.
        var argumentFile = job.ExpandVariables("$(args[params].path)");
        // "params" has no underscore, so its file falls back to the .dat extension. "script_scr"
        // then gets number 1, because arg_0 already used the counter.
        Assert.Equal(Path.Combine(job.WorkingFolder, "arg_0.dat"), argumentFile);
        // TrimStart removes a UTF-8 byte order mark that the written file may begin with.
        Assert.Equal("name=/data/model.rvt", File.ReadAllText(argumentFile).TrimStart('\uFEFF'));
        var settingFile = job.ExpandVariables("$(settings[script_scr].path)");
        Assert.Equal(Path.Combine(job.WorkingFolder, "setting_1.scr"), settingFile);
        Assert.Equal("run /opt/engine/", File.ReadAllText(settingFile).TrimStart('\uFEFF'));
        // .value gives the raw text, not expanded and not written to a file.
        Assert.Equal("name=$(args[input_rvtFile].path)", job.ExpandVariables("$(args[params].value)"));

        // Unknown names are collected before the throw, so one exception names both the missing
        // argument and the unknown source.
        var error = Assert.Throws<ArgumentException>(() => job.ExpandVariables("$(args[missing].path) $(nope.path)"));
        Assert.Contains("'missing'", error.Message);
        Assert.Contains("'nope'", error.Message);
    }

    [Fact]
    public void DisposeRemovesTheJobFolderTree()
    {
        var job = CreateJob();
        // A nested tree checks that Dispose deletes recursively. The second Dispose checks that a
        // folder already gone causes no exception.
        Directory.CreateDirectory(Path.Combine(job.WorkingFolder, "a", "b"));
        File.WriteAllText(Path.Combine(job.WorkingFolder, "a", "b", "f.txt"), "x");
        job.Dispose();
        Assert.False(Directory.Exists(job.WorkingFolder));
        job.Dispose();
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }
}

public class EngineRunnerTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("das-runner-").FullName;
    private readonly EngineRunner runner = new EngineRunner(new NopChildProcessManager(), NullLogger<EngineRunner>.Instance);

    [Fact]
    public async Task RunsTheCommandInTheFolderWithTheEnvironment()
    {
        var lines = new List<string>();
        // The script writes to stdout and to stderr and ends with code 3. The callback gets lines
        // from both streams, which may come from different threads in either order, so the list is
        // locked and compared after sorting.
        var exitCode = await runner.RunAsync(
            new JobParametersToRunProcess(SimpleId.Parse("job1"), "echo \"$GREETING\"; pwd; echo oops >&2; exit 3", folder, new() { ["GREETING"] = "hello" }),
            CancellationToken.None,
            (line, input, token) =>
            {
                Assert.NotNull(input);
                lock (lines)
                {
                    lines.Add(line);
                }
                return Task.CompletedTask;
            });

        // A non-zero exit comes back as the returned code, not as an exception.
        Assert.Equal(3, exitCode);
        // pwd prints the working folder, which shows the command ran in the given folder.
        Assert.Equal(new[] { "hello", "oops", new DirectoryInfo(folder).FullName }.Order(), lines.Order());
    }

    [Fact]
    public async Task CancellationKillsTheCommandAndItsChildren()
    {
        using var cancellation = new CancellationTokenSource();
        // The shell puts sleep in the background, prints its process id and waits. The callback
        // saves that first line, then cancels the run.
        var run = runner.RunAsync(
            new JobParametersToRunProcess(SimpleId.Parse("job1"), "sleep 60 & echo $!; wait", folder, new()),
            cancellation.Token,
            (line, input, token) =>
            {
                File.WriteAllText(Path.Combine(folder, "child"), line);
                cancellation.Cancel();
                return Task.CompletedTask;
            });

        // Cancellation must end the run with OperationCanceledException or a subclass. Afterwards
        // the background sleep, a child of the shell, must also be gone.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run);
        var child = int.Parse(File.ReadAllText(Path.Combine(folder, "child")));
        // Killing takes time, so the test polls every 50 ms, up to Patience, before it asserts.
        var deadline = DateTime.UtcNow + LocalService.Patience;
        while (IsAlive(child) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(50);
        }
        Assert.False(IsAlive(child));
    }

    /// <summary>
    /// A process counts as alive while its /proc status file exists and its state is not Z. A
    /// zombie has exited but has not yet been reaped.
    /// </summary>
    private static bool IsAlive(int pid)
    {
        var status = $"/proc/{pid}/status";
        return File.Exists(status) && !File.ReadAllText(status).Contains("State:\tZ");
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }
}
