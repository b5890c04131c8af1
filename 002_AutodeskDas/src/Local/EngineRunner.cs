/*
 * Starts an engine command as a child process with all three standard streams redirected, and
 * streams each output line back through a callback supplied by the caller. While the run lasts,
 * the process is registered with the child process manager under the job's id. Cancellation is
 * wired to killing the whole process tree. The suspend, resume and state queries are forwarded to
 * the same manager by job id, so they can only find a process while RunAsync has it registered.
 */
using Autodesk.Das.Shared.Models;
using Das.Local.PAL;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    /// <summary>
    /// Runs a job's command, registered with the child process manager: on Windows the program that the
    /// command names first, with the rest as its arguments; elsewhere through the system shell.
    /// </summary>
    internal class EngineRunner : IRunCommand
    {
        private readonly IChildProcessManager childProcessManager;
        private readonly ILogger<EngineRunner> logger;

        public EngineRunner(IChildProcessManager childProcessManager, ILogger<EngineRunner> logger)
        {
            this.childProcessManager = childProcessManager;
            this.logger = logger;
        }

        /// <summary>
        /// Hands every output and error line to output, with the process's standard input, and
        /// returns the exit code. Cancellation kills the whole process tree and ends in
        /// OperationCanceledException.
        /// </summary>
        public async Task<int> RunAsync(JobParametersToRunProcess arguments,
            CancellationToken cancellationToken, Func<string, StreamWriter, CancellationToken, Task> output)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var startInfo = new ProcessStartInfo
            {
                WorkingDirectory = arguments.WorkingFolder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            if (OperatingSystem.IsWindows())
            {
                // The engine's program is started itself, so that its own handle is suspended and put into the job object.
                var command = arguments.Command;
                // Example: for "\"C:\\a b\\x.exe\" -i in.dwg" the command is quoted, end is the
                // closing quote, FileName is C:\a b\x.exe and Arguments is the rest after that
                // quote, " -i in.dwg". For "x.exe -i" end is the first space, giving x.exe and
                // "-i".
                var quoted = command.StartsWith('"');
                var end = quoted ? command.IndexOf('"', 1) : command.IndexOf(' ');
                // With no closing quote or no space, the whole command is the program name and
                // there are no arguments.
                if (end < 0)
                {
                    end = command.Length;
                }
                startInfo.FileName = quoted ? command[1..end] : command[..end];
                startInfo.Arguments = end < command.Length ? command[(end + 1)..] : string.Empty;
            }
            else
            {
                // sh -c takes the whole command as one argument, so the shell itself handles
                // quoting, pipes and variable expansion.
                startInfo.FileName = "/bin/sh";
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add(arguments.Command);
            }
            if (arguments.EnvVars != null)
            {
                foreach (var variable in arguments.EnvVars)
                {
                    // The indexer overrides any inherited variable of the same name instead of
                    // adding a duplicate.
                    startInfo.Environment[variable.Key] = variable.Value;
                }
            }

            using var process = Process.Start(startInfo);
            logger.LogInformation("Job {Id}: started process {Pid}: {Command}", arguments.Id, process.Id, arguments.Command);
            childProcessManager.AddProcess(process, arguments.Id);
            try
            {
                // The registration is disposed before returning, so a later cancellation cannot
                // kill a process that has already been released.
                using (cancellationToken.Register(() => Kill(process)))
                {
                    // Both streams are read at once so that a full pipe on either one cannot block
                    // the child; the two readers share the single stdin writer.
                    var stdout = PumpAsync(process.StandardOutput, process.StandardInput, output, cancellationToken);
                    var stderr = PumpAsync(process.StandardError, process.StandardInput, output, cancellationToken);
                    // No token is passed, so after a kill this waits for the process to exit; only
                    // then is cancellation turned into OperationCanceledException, before the
                    // readers are awaited.
                    await process.WaitForExitAsync();
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.WhenAll(stdout, stderr);
                }
                return process.ExitCode;
            }
            finally
            {
                // This runs on success, failure and cancellation alike, so the manager never keeps
                // a finished job's process.
                childProcessManager.RemoveProcess(arguments.Id);
            }
        }

        public bool SuspendOrResumeJob(SimpleId jobId, bool resume)
        {
            return childProcessManager.SuspendOrResumeProcess(jobId, resume);
        }

        public ProcessState? GetJobProcessState(SimpleId id)
        {
            return childProcessManager.GetJobProcessState(id);
        }

        private static async Task PumpAsync(StreamReader reader, StreamWriter input,
            Func<string, StreamWriter, CancellationToken, Task> output, CancellationToken cancellationToken)
        {
            string line;
            // ReadLineAsync returns null once the child closes the stream, which ends this reader.
            while ((line = await reader.ReadLineAsync()) != null)
            {
                await output(line, input, cancellationToken);
            }
        }

        private void Kill(Process process)
        {
            // Kill can race with a normal exit, so failures are logged or ignored rather than
            // thrown from the cancellation callback.
            try
            {
                process.Kill(entireProcessTree: true);
            }
            catch (InvalidOperationException)
            {
                // The process has already exited.
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "Cannot kill process {Pid}.", process.Id);
            }
        }
    }
}
