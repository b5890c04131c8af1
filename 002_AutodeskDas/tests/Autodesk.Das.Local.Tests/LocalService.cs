using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Autodesk.Das.Local.Tests;

/// <summary>
/// The real program, started as its own process on 127.0.0.1 with a free port, with the stand-in
/// engine and a folder of its own for activities, files and jobs.
/// </summary>
public class LocalService : IDisposable
{
    // A safety net for a service that stops answering, not a measure of any test.
    public static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Settings that make the stand-in engine wait long enough to be cancelled or timed out.
    /// </summary>
    public const string SlowSettings = """{ "ENGINE_DELAY": { "value": "60", "isEnvironmentVariable": true } }""";

    public Process Process { get; }
    public string Root { get; } = Directory.CreateTempSubdirectory("das-local-").FullName;
    public string ActivitiesFolder => Path.Combine(Root, "activities");
    public string JobsFolder => Path.Combine(Root, "jobs");
    public int Port { get; }

    public LocalService(params string[] options)
    {
        Directory.CreateDirectory(ActivitiesFolder);
        foreach (var example in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "activities")))
        {
            File.Copy(example, Path.Combine(ActivitiesFolder, Path.GetFileName(example)));
        }

        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "Autodesk.Das.Local.dll"),
            "--urls", "http://127.0.0.1:0", "--EngineFolder", Path.Combine(AppContext.BaseDirectory, "engine"),
            "--ActivitiesFolder", ActivitiesFolder, "--JobsRootFolder", JobsFolder }.Concat(options))
        {
            startInfo.ArgumentList.Add(argument);
        }
        Process = Process.Start(startInfo)!;

        const string listening = "Now listening on: http://127.0.0.1:";
        string line;
        while ((line = Process.StandardOutput.ReadLine()) != null && !line.Contains(listening))
        {
        }
        Assert.NotNull(line);
        Port = int.Parse(line.Substring(line.IndexOf(listening) + listening.Length));
        // Keeps the log pipe drained so the service never blocks on it.
        _ = Process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }

    public string WriteActivity(string id, string json)
    {
        File.WriteAllText(Path.Combine(ActivitiesFolder, id + ".json"), json);
        return id;
    }

    /// <summary>
    /// An activity running the stand-in engine on input, output and summary, with the given
    /// settings.
    /// </summary>
    public string WriteEngineActivity(string id, string settings = "{}")
    {
        return WriteActivity(id, $$"""
            {
              "id": "{{id}}", "engine": "Local.Engine+prod",
              "commandLine": "sh \"$(engine.path)engine.sh\" \"$(args[input].path)\" \"$(args[output].path)\" \"$(args[summary].path)\"",
              "parameters": { "input": { "verb": "get", "required": true }, "output": { "verb": "put", "required": true }, "summary": { "verb": "put" } },
              "settings": {{settings}}
            }
            """);
    }

    public string PathOf(string name) => Path.Combine(Root, name);

    /// <summary>
    /// A PostWorkItem message for the engine activity's input, output and summary files in Root.
    /// </summary>
    public string Post(string conversationId, string id, string activityId, int priority = 0, string input = "in.txt", JObject headers = null)
    {
        var message = new JObject
        {
            ["action"] = "PostWorkItem",
            ["conversationId"] = conversationId,
            ["priority"] = priority,
            ["data"] = new JObject
            {
                ["activityId"] = activityId,
                ["arguments"] = new JObject
                {
                    ["input"] = new JObject { ["url"] = new Uri(PathOf(input)).AbsoluteUri },
                    ["output"] = new JObject { ["url"] = new Uri(PathOf(id + ".out.txt")).AbsoluteUri, ["verb"] = "put" },
                    ["summary"] = new JObject { ["url"] = new Uri(PathOf(id + ".summary.json")).AbsoluteUri, ["verb"] = "put" },
                },
            },
        };
        if (id != null)
        {
            message["data"]["id"] = id;
        }
        if (headers != null)
        {
            message["headers"] = headers;
        }
        return message.ToString();
    }

    public static string Cancel(string conversationId, string id)
    {
        return new JObject { ["action"] = "CancelWorkItem", ["conversationId"] = conversationId, ["data"] = id }.ToString();
    }

    public async Task<ServiceClient> ConnectAsync()
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/"), CancellationToken.None);
        return new ServiceClient(socket);
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            Process.Kill(entireProcessTree: true);
            Process.WaitForExit();
        }
        Directory.Delete(Root, true);
    }
}

/// <summary>
/// The program with its default options, shared by a class of tests.
/// </summary>
public class DefaultLocalService : LocalService
{
}

public class ServiceClient : IDisposable
{
    private readonly ClientWebSocket socket;

    public ServiceClient(ClientWebSocket socket)
    {
        this.socket = socket;
    }

    public Task SendAsync(string json)
    {
        return socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
    }

    public async Task<JObject> ReceiveAsync()
    {
        using var patience = new CancellationTokenSource(LocalService.Patience);
        var buffer = new byte[65536];
        using var message = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, patience.Token);
            message.Write(buffer, 0, result.Count);
        }
        while (!result.EndOfMessage);
        return JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
    }

    /// <summary>
    /// Every reply, summed up as "action" or "Status:status", until the final status of the job.
    /// </summary>
    public async Task<List<string>> ReceiveUntilDoneAsync(string id)
    {
        var replies = new List<string>();
        while (true)
        {
            var reply = await ReceiveAsync();
            var status = (string)reply["data"]["status"];
            replies.Add(status == null ? (string)reply["action"] : "Status:" + status);
            if ((string)reply["data"]["id"] == id && status != null && status != "pending" && status != "inprogress")
            {
                return replies;
            }
        }
    }

    public Task CloseAsync()
    {
        return socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }

    public void Dispose()
    {
        socket.Dispose();
    }
}
