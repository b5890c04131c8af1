using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace Das.Local.PAL
{
    /// <summary>
    /// Creates the cleaner that removes a job's folder once the job is done.
    /// </summary>
    internal static class JobEnvironmentCleanerFactory
    {
        public static IJobEnvironmentCleaner Create(string folder, ILogger logger)
        {
            return new FolderCleaner(folder, logger);
        }

        /// <summary>
        /// Deletes the folder and everything in it; what cannot be deleted is logged, not thrown.
        /// </summary>
        private class FolderCleaner : IJobEnvironmentCleaner
        {
            private readonly string folder;
            private readonly ILogger logger;

            public FolderCleaner(string folder, ILogger logger)
            {
                this.folder = folder;
                this.logger = logger;
            }

            public void Cleanup()
            {
                try
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    logger?.LogWarning(e, "Cannot delete the job folder {Folder}.", folder);
                }
            }
        }
    }
}
