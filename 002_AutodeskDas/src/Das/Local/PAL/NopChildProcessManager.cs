using Autodesk.Das.Shared.Models;
using System.Diagnostics;

namespace Das.Local.PAL
{
    /// <summary>
    /// The manager off Windows: it tracks no process, knows no state and suspends nothing.
    /// </summary>
    internal class NopChildProcessManager : IChildProcessManager
    {
        public void AddProcess(Process process, SimpleId id)
        {
        }

        public void RemoveProcess(SimpleId id)
        {
        }

        public ProcessState? GetJobProcessState(SimpleId id)
        {
            return null;
        }

        public bool SuspendOrResumeProcess(SimpleId id, bool resume)
        {
            return false;
        }
    }
}
