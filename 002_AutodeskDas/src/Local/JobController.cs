/*
 * Keeps a queue and a running set of jobs, shared by the per-client socket loops and a single
 * scheduling loop, all guarded by one lock. ProcessClientAsync validates and enqueues posted work
 * items or cancels them. RunAsync, every 100 ms, moves announced queued jobs into the running set
 * up to the parallelism limit, stops jobs past their timeout and, if enabled, suspends
 * lower-priority jobs. Each started job runs on the thread pool through RunJobAsync, which drives
 * the engine through IRunCommand, reports InProgress and a final status on the posting client's
 * socket and removes itself from the running set. Socket sends always happen outside the lock.
 */
using Autodesk.Das.Local.CER;
using Autodesk.Das.Shared.Models;
using Autodesk.Das.Shared.Utility;
using Das.Local.PAL;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    /// <summary>
    /// Turns the work items that clients post into local jobs, runs them with the engine and
    /// answers over each client's socket.
    /// </summary>
    internal class JobController : IJobController
    {
        private const string ApiKeyHeaderName = "x-api-key";
        private static readonly TimeSpan SchedulingInterval = TimeSpan.FromMilliseconds(100);

        private readonly JobControllerOptions options;
        private readonly IRunCommand runCommand;
        private readonly ILogger<JobController> logger;
        private readonly CerHandler cerHandler;
        /// <summary>
        /// Guards queued, running and clients; every read or change of them takes this lock.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Kept in arrival order, which is the start order when priorities are off.
        /// </summary>
        private readonly List<JobEntry> queued = new List<JobEntry>();
        /// <summary>
        /// Keyed by job id; StartQueuedJobs adds entries and only RunJobAsync removes them, once
        /// the run has ended.
        /// </summary>
        private readonly Dictionary<SimpleId, JobEntry> running = new Dictionary<SimpleId, JobEntry>();
        /// <summary>
        /// Connected clients; while any is connected the service does not count as idle.
        /// </summary>
        private int clients;

        /// <summary>
        /// A job with its scheduling state. A queued job starts only once its client was told
        /// it is pending.
        /// </summary>
        private class JobEntry
        {
            public LocalJob Job;
            /// <summary>
            /// Set only after Pending has been sent, so the scheduler cannot start the job and send
            /// InProgress before Pending.
            /// </summary>
            public bool Announced;
            public DateTime Started;
            public CancellationTokenSource Cancellation;
            /// <summary>
            /// Stop overwrites this before cancelling, so the run reports why it was stopped; a
            /// plain cancellation leaves Cancelled.
            /// </summary>
            public Status CancelStatus = Status.Cancelled;
        }

        public JobController(IOptions<JobControllerOptions> options, IRunCommand runCommand, ILogger<JobController> logger)
        {
            this.options = options.Value;
            this.runCommand = runCommand;
            this.logger = logger;
            cerHandler = new CerHandler(logger, this.options.EngineFolder);
        }

        /// <summary>
        /// Reads the client's messages until it closes. A message that cannot be read gets an
        /// error reply and the connection stays open.
        /// </summary>
        public async Task ProcessClientAsync(IJsonWebSocket socket)
        {
            lock (sync)
            {
                // Counted before the first read and uncounted in the finally block, so the idle
                // check sees the client for the whole session.
                clients++;
            }
            try
            {
                while (true)
                {
                    IWebSocketMessage message;
                    try
                    {
                        message = await socket.ReceiveAsync();
                    }
                    catch (Exception e) when (!IsConnectionError(e))
                    {
                        logger.LogWarning("Cannot read a message: {Message}", e.Message);
                        await SendAsync(socket, WebSocketMessageFactory.CreateWorkItemError(string.Empty, e.Message));
                        continue;
                    }

                    if (message == null)
                    {
                        break;
                    }

                    // The key is checked only when one is configured. Example: with ApiKey "k", a
                    // message without headers or with another x-api-key value is rejected; with an
                    // empty ApiKey every message passes.
                    if (!string.IsNullOrEmpty(options.ApiKey) &&
                        !(message.Headers != null && message.Headers.TryGetValue(ApiKeyHeaderName, out var key) && key == options.ApiKey))
                    {
                        await SendAsync(socket, WebSocketMessageFactory.CreateWorkItemError(message.ConversationId, "Invalid API key."));
                        continue;
                    }

                    // Messages of any other type are ignored without a reply.
                    switch (message)
                    {
                        case WebSocketMessage<WorkItem> post:
                            await PostWorkItemAsync(socket, post);
                            break;
                        case WebSocketMessage<SimpleId> cancel:
                            await CancelWorkItemAsync(socket, cancel);
                            break;
                    }
                }
            }
            catch (Exception e) when (IsConnectionError(e))
            {
                logger.LogInformation("Client connection lost: {Message}", e.Message);
            }
            finally
            {
                lock (sync)
                {
                    clients--;
                }
                // Without this option, the jobs of a lost client keep running and their later
                // sends fail and are only logged.
                if (options.AutoWorkItemCancellation)
                {
                    CancelJobsOf(socket);
                }
            }
        }

        /// <summary>
        /// Starts queued jobs and watches the running ones until the service has been idle for
        /// IdleTimeout.
        /// </summary>
        public async Task RunAsync()
        {
            // The service stops only after IdleTimeout of uninterrupted idle ticks; any client,
            // queued or running job resets the clock, and DebugMode never stops.
            var lastBusy = DateTime.UtcNow;
            while (true)
            {
                lock (sync)
                {
                    var now = DateTime.UtcNow;
                    if (clients > 0 || queued.Count > 0 || running.Count > 0)
                    {
                        lastBusy = now;
                    }
                    else if (!options.DebugMode && now - lastBusy >= options.IdleTimeout)
                    {
                        logger.LogInformation("Idle for {IdleTimeout}: stopping.", options.IdleTimeout);
                        return;
                    }

                    // Starting comes first, so the priority pass also covers jobs started in this
                    // same tick; their Started is now, so they cannot time out in it.
                    StartQueuedJobs(now);
                    StopTimedOutJobs(now);
                    if (options.PrioritySchedulingFlag)
                    {
                        ApplyPriorities();
                    }
                }
                // The delay is outside the lock so that clients can post and cancel between ticks.
                await Task.Delay(SchedulingInterval);
            }
        }

        /// <summary>
        /// Stops every running engine process and removes the jobs folder, which holds every
        /// job's working folder.
        /// </summary>
        public void Cleanup()
        {
            lock (sync)
            {
                queued.Clear();
                foreach (var entry in running.Values)
                {
                    // This only signals each run; the engines are killed through their runs'
                    // cancellation registrations.
                    entry.Cancellation.Cancel();
                }
            }
            JobEnvironmentCleanerFactory.Create(options.JobsRootFolder, logger).Cleanup();
        }

        private async Task PostWorkItemAsync(IJsonWebSocket socket, WebSocketMessage<WorkItem> message)
        {
            var workItem = message.Data;
            JobEntry entry;
            try
            {
                if (workItem.Id == null)
                {
                    // The generated id is a GUID as 32 hex digits with no hyphens.
                    workItem.AddId(SimpleId.Parse(Guid.NewGuid().ToString("N")));
                }

                // Any failure from here on, such as a missing activity, a bad command line or
                // unbound arguments, becomes an error reply that carries the work item id.
                var activity = ReadActivity(workItem.ActivityId);
                VariableExpander.ValidateCommandLine(activity);
                var boundArguments = JobHelper.CreateBoundArguments(activity.Parameters, workItem.Arguments);
                var settings = (activity.Settings ?? new Dictionary<Name, ISetting>()).ToDictionary(s => (string)s.Key, s => s.Value);
                var job = new Job(workItem.Id, workItem.ActivityId, activity.CommandLine, null, null, settings, null,
                    new Dictionary<string, IBoundArgument>(boundArguments), null, null, DateTime.UtcNow);

                lock (sync)
                {
                    // The check and the insert share one lock, so two concurrent posts with the
                    // same id cannot both be queued.
                    if (queued.Any(e => e.Job.Job.Id.Equals(workItem.Id)) || running.ContainsKey(workItem.Id))
                    {
                        throw new ArgumentException($"A work item with id {workItem.Id} is already queued or running.", "id");
                    }
                    // A message without a priority gets 0.
                    entry = new JobEntry { Job = new LocalJob(message.ConversationId, job, socket, message.Priority ?? 0, options, logger) };
                    queued.Add(entry);
                }
            }
            catch (Exception e)
            {
                logger.LogWarning("Work item {Id} rejected: {Message}", workItem.Id, e.Message);
                await SendAsync(socket, WebSocketMessageFactory.CreateWorkItemError(message.ConversationId, e.Message, workItem.Id));
                return;
            }

            // The send happens outside the lock; until Announced is set, the scheduler skips this
            // entry.
            await SendStatusAsync(entry.Job, Status.Pending);
            lock (sync)
            {
                entry.Announced = true;
            }
        }

        private async Task CancelWorkItemAsync(IJsonWebSocket socket, WebSocketMessage<SimpleId> message)
        {
            var id = message.Data;
            JobEntry entry;
            lock (sync)
            {
                // A queued job is removed and reported cancelled here; a running job is only
                // stopped and reported by its run.
                entry = queued.FirstOrDefault(e => e.Job.Job.Id.Equals(id));
                if (entry != null)
                {
                    queued.Remove(entry);
                }
                else if (running.TryGetValue(id, out var runningEntry))
                {
                    // The job's own run reports the cancelled status once its process is stopped.
                    Stop(runningEntry, Status.Cancelled);
                    return;
                }
            }

            // Null here means the id was neither queued nor running.
            if (entry == null)
            {
                await SendAsync(socket, WebSocketMessageFactory.CreateWorkItemError(message.ConversationId, $"No work item with id {id} is queued or running.", id));
                return;
            }
            entry.Job.Dispose();
            await SendStatusAsync(entry.Job, Status.Cancelled);
        }

        private void CancelJobsOf(IJsonWebSocket socket)
        {
            List<JobEntry> dropped;
            lock (sync)
            {
                // Jobs are matched to their client by socket reference.
                dropped = queued.Where(e => e.Job.WebSocket == socket).ToList();
                queued.RemoveAll(dropped.Contains);
                foreach (var entry in running.Values.Where(e => e.Job.WebSocket == socket))
                {
                    Stop(entry, Status.Cancelled);
                }
            }
            // Dropped jobs are disposed outside the lock, and no status is sent since their client
            // is gone.
            foreach (var entry in dropped)
            {
                logger.LogInformation("Job {Id} cancelled: its client is gone.", entry.Job.Job.Id);
                entry.Job.Dispose();
            }
        }

        private Activity ReadActivity(AliasId activityId)
        {
            // The activity file is named after the id's string form plus .json, inside
            // ActivitiesFolder.
            var path = Path.Combine(options.ActivitiesFolder, activityId + ".json");
            if (!File.Exists(path))
            {
                throw new ArgumentException($"The activity {activityId} is not found.", "activityId");
            }
            return JsonConvert.DeserializeObject<Activity>(File.ReadAllText(path));
        }

        private void StartQueuedJobs(DateTime now)
        {
            // Starts as many jobs as the limit allows. Example: with MaxParallelism 2, one running
            // job and three announced ones, a single job starts and the rest wait for later ticks.
            while (running.Count < options.MaxParallelism)
            {
                var candidates = queued.Where(e => e.Announced);
                // OrderByDescending is stable, so equal priorities keep their queue order.
                var next = options.PrioritySchedulingFlag
                    ? candidates.OrderByDescending(e => e.Job.JobPriority).FirstOrDefault()
                    : candidates.FirstOrDefault();
                if (next == null)
                {
                    return;
                }

                // The entry enters running before its task starts, so the loop condition and the
                // next tick already count it.
                queued.Remove(next);
                next.Started = now;
                next.Cancellation = new CancellationTokenSource();
                running.Add(next.Job.Job.Id, next);
                // The task is not awaited; RunJobAsync turns failures into a status itself.
                _ = Task.Run(() => RunJobAsync(next));
            }
        }

        private void StopTimedOutJobs(DateTime now)
        {
            if (options.DebugMode)
            {
                return;
            }
            foreach (var entry in running.Values)
            {
                // Jobs already being stopped are skipped, so their CancelStatus is not
                // overwritten. Example: with JobTimeout 10 minutes, a job started at t is stopped
                // on the first tick after t plus 10 minutes and reports FailedLimitProcessingTime.
                if (!entry.Cancellation.IsCancellationRequested && now - entry.Started > options.JobTimeout)
                {
                    logger.LogWarning("Job {Id} ran longer than {JobTimeout}: stopping it.", entry.Job.Job.Id, options.JobTimeout);
                    Stop(entry, Status.FailedLimitProcessingTime);
                }
            }
        }

        /// <summary>
        /// Stops a running job; its run then reports the given status.
        /// </summary>
        private static void Stop(JobEntry entry, Status status)
        {
            // The status is set before Cancel, so RunJobAsync's cancellation handler reads it.
            entry.CancelStatus = status;
            entry.Cancellation.Cancel();
        }

        /// <summary>
        /// Suspends each running job while one of higher priority runs, and resumes it when none
        /// does.
        /// </summary>
        private void ApplyPriorities()
        {
            if (running.Count == 0)
            {
                return;
            }
            // Example: with running priorities 5, 5 and 1, both 5s run and the 1 is suspended;
            // once the 5s finish, 1 is the highest and the job is resumed.
            var highest = running.Values.Max(e => e.Job.JobPriority);
            foreach (var entry in running.Values)
            {
                var id = entry.Job.Job.Id;
                // A null state, as before a job's process is registered, matches neither branch,
                // so the job is left alone until a later tick.
                var state = runCommand.GetJobProcessState(id);
                var outranked = entry.Job.JobPriority < highest;
                if (outranked && state == ProcessState.Running)
                {
                    runCommand.SuspendOrResumeJob(id, false);
                }
                else if (!outranked && state == ProcessState.Suspended)
                {
                    runCommand.SuspendOrResumeJob(id, true);
                }
            }
        }

        private async Task RunJobAsync(JobEntry entry)
        {
            var localJob = entry.Job;
            Status status;
            try
            {
                await SendStatusAsync(localJob, Status.InProgress);
                status = await ExecuteAsync(localJob, entry.Cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                // OperationCanceledException comes from the runner after Stop, so the stop's
                // reason becomes the status.
                status = entry.CancelStatus;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Job {Id} failed.", localJob.Job.Id);
                status = Status.FailedInstructions;
            }

            // The job is disposed and removed before the final status is sent; removing it frees a
            // slot for the next tick.
            localJob.Dispose();
            lock (sync)
            {
                running.Remove(localJob.Job.Id);
            }
            logger.LogInformation("Job {Id}: {Status}", localJob.Job.Id, status);
            await SendStatusAsync(localJob, status);
        }

        /// <summary>
        /// Runs each command line entry, then reports the outputs the engine wrote.
        /// </summary>
        private async Task<Status> ExecuteAsync(LocalJob localJob, CancellationToken cancellationToken)
        {
            var job = localJob.Job;
            // Entries run in order, and the first that cannot be expanded or exits non-zero ends
            // the job with FailedInstructions.
            foreach (var commandLine in job.CommandLine)
            {
                JobParametersToRunProcess parameters;
                try
                {
                    // Only string settings marked as environment variables are passed, each value
                    // expanded by the job first.
                    var environment = job.Settings
                        .Where(s => s.Value is StringSetting setting && setting.IsEnvironmentVariable)
                        .ToDictionary(s => s.Key, s => localJob.ExpandVariables(((StringSetting)s.Value).Value));
                    parameters = new JobParametersToRunProcess(job.Id, localJob.ExpandVariables(commandLine), localJob.WorkingFolder, environment);
                }
                catch (ArgumentException e)
                {
                    logger.LogError("Job {Id}: {Message}", job.Id, e.Message);
                    return Status.FailedInstructions;
                }

                // Each output line is only logged; the stdin writer is not used.
                var exitCode = await runCommand.RunAsync(parameters, cancellationToken, (line, input, token) =>
                {
                    logger.LogInformation("Job {Id}: {Line}", job.Id, line);
                    return Task.CompletedTask;
                });
                if (exitCode != 0)
                {
                    logger.LogError("Job {Id}: the engine exited with {ExitCode}.", job.Id, exitCode);
                    return Status.FailedInstructions;
                }
            }

            var status = Status.Success;
            foreach (var argument in job.BoundArguments)
            {
                // Only bound xref arguments with PUT, POST or PATCH count as outputs; inputs are
                // skipped.
                if (argument.Value is not BoundXrefTreeArgument output || !(output.Verb is Verb.Put or Verb.Post or Verb.Patch))
                {
                    continue;
                }

                var path = localJob.GetPathFor(argument.Key, output);
                if (!File.Exists(path))
                {
                    // A missing required output sets FailedUpload, but the loop goes on and still
                    // sends the outputs that exist.
                    if (!output.Optional)
                    {
                        logger.LogError("Job {Id}: the output {Name} is missing at {Path}.", job.Id, argument.Key, path);
                        status = Status.FailedUpload;
                    }
                    continue;
                }

                // JSON outputs are parsed and sent inline; other files are reported by their URL.
                if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    var result = new WorkItemResultJson(job.Id, argument.Key, JObject.Parse(File.ReadAllText(path)));
                    await SendAsync(localJob.WebSocket, WebSocketMessageFactory.CreateWorkItemResult(localJob.WebSocketConversationId, result, (int)localJob.JobPriority));
                }
                else
                {
                    var result = new WorkItemResultFile(job.Id, argument.Key, output.Url);
                    await SendAsync(localJob.WebSocket, WebSocketMessageFactory.CreateWorkItemResult(localJob.WebSocketConversationId, result, (int)localJob.JobPriority));
                }
            }
            return status;
        }

        private Task SendStatusAsync(LocalJob localJob, Status status)
        {
            // The status carries the time the job was queued as its statistics.
            var workItemStatus = new WorkItemStatus(localJob.Job.Id, status, null, new WorkItemStatus.Statistics(localJob.Job.TimeQueued));
            return SendAsync(localJob.WebSocket, WebSocketMessageFactory.CreateWorkItemStatus(localJob.WebSocketConversationId, workItemStatus, (int)localJob.JobPriority));
        }

        /// <summary>
        /// A client that went away cannot be answered; that is logged, not thrown.
        /// </summary>
        private async Task SendAsync<T>(IJsonWebSocket socket, WebSocketMessage<T> message) where T : class
        {
            try
            {
                await socket.SendAsync(message);
            }
            catch (Exception e)
            {
                logger.LogWarning("Cannot send {Action} to the client: {Message}", message.Action, e.Message);
            }
        }

        private static bool IsConnectionError(Exception e)
        {
            // These exception types end a client session instead of getting an error reply.
            return e is WebSocketException || e is OperationCanceledException || e is IOException || e is ObjectDisposedException;
        }
    }
}
