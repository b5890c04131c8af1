/*
 * Contract for tracking child processes by SimpleId: register or drop a process, read its Running
 * or Suspended state, and suspend or resume it.
 */
using Autodesk.Das.Shared.Models;
using System.Diagnostics;

namespace Das.Local.PAL
{
    internal interface IChildProcessManager
    {
        void AddProcess(Process process,
            SimpleId id);
        void RemoveProcess(SimpleId id);
        ProcessState? GetJobProcessState(SimpleId id);
        bool SuspendOrResumeProcess(SimpleId id, bool resume);
    }
}
