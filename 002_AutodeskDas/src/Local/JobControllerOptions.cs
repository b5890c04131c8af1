/*
 * Holds settings for a local job controller, with defaults for timeouts, folders, debug mode and
 * parallelism, and gives each process its own jobs folder.
 */
using System;
using System.Diagnostics;
using System.IO;

#nullable disable

namespace Autodesk.Das.Local
{
    internal class JobControllerOptions
    {
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan JobTimeout { get; set; } = TimeSpan.FromMinutes(10);
        public string EngineFolder { get; set; } = string.Empty;
        public string JobsRootFolder { get; set; } = string.Empty;
        /// <summary>
        /// Activity definitions, one JSON file per activity named after its full id, such as
        /// Local.Upper+prod.json.
        /// </summary>
        public string ActivitiesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Activities");
        /// <summary>
        /// Rebuilt from the temp path on every read and has no setter.
        /// </summary>
        public string JobRootRootFolder => Path.Combine(Path.GetTempPath(), ".das.local.jobsroot");
        /// <summary>
        /// Defaults to whether a debugger is attached when the options are created.
        /// </summary>
        public bool DebugMode { get; set; } = Debugger.IsAttached;
        public string ApiKey { get; set; } = string.Empty;
        public int MaxParallelism { get; set; }
        public bool PrioritySchedulingFlag { get; set; }
        public bool AutoWorkItemCancellation { get; set; }
        public JobControllerOptions()
        {
            // Runs after the property initializers and replaces the empty default, so process 4242
            // gets <temp>/.das.local.jobsroot/4242.
            JobsRootFolder = Path.Combine(JobRootRootFolder, Process.GetCurrentProcess().Id.ToString());
            // Defaults to the machine's logical processor count.
            MaxParallelism = Environment.ProcessorCount;
        }
    }
}
