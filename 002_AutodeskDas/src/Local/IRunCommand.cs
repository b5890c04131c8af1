/*
 * Runs a job process asynchronously to an int result, streaming through a callback that takes a
 * string, a StreamWriter and a token. It can also suspend, resume or query the job's process by
 * id.
 */
using Autodesk.Das.Shared.Models;
using Das.Local.PAL;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    public interface IRunCommand
    {
        Task<int> RunAsync(JobParametersToRunProcess arguments,
            CancellationToken cancellationToken, Func<string, StreamWriter, CancellationToken, Task> output);
        bool SuspendOrResumeJob(SimpleId jobId, bool resume);
        ProcessState? GetJobProcessState(SimpleId id);
    }
}
