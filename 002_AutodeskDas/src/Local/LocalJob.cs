using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using Autodesk.Das.Shared.Models;
using Autodesk.Das.Shared.Utility;
using Microsoft.Extensions.Logging;
using LocalEnvCleaner = global::Das.Local.PAL.JobEnvironmentCleanerFactory;

namespace Autodesk.Das.Local
{
    /// <summary>
    /// This class represents a specific instance of processing of a job 
    /// originating from a specific collaborator.
    /// </summary>
    internal class LocalJob : VariableExpander.IContext, IDisposable
    {
        /// <summary>
        /// This abstraction is exposed to callers, but the path methods below write through
        /// System.IO directly, so substituting it does not affect them.
        /// </summary>
        public IFileSystem FileSystem { get; } = new FileSystem();

        /// <summary>
        /// The WorkItem of this job.
        /// </summary>
        public Job Job { get; private set; }

        /// <summary>
        /// The WebSocket with which this job was requested.
        /// </summary>
        public IJsonWebSocket WebSocket { get; }

        /// <summary>
        /// A folder where all data involving the processing of this job is stored.
        /// </summary>
        public string WorkingFolder { get; }

        /// <summary>
        /// The priority which the job has been given.
        /// </summary>
        public Priority JobPriority { get; }

        // Internal counter, to name files uniquely.
        private int counter = 0;

        private JobControllerOptions options;
        private ILogger logger;

        /// <summary>
        /// The WebSocket conversation provided in the WorkingItem
        /// of this job.
        /// </summary>
        public string WebSocketConversationId { get; }

        /// <summary>
        /// Out-of-range values are clamped rather than rejected, so the cast only ever sees 0, 1 or
        /// 2: -5 becomes 0 and 7 becomes 2.
        /// </summary>
        public static Priority GetPriority(int priorityInt)
        {
            return (Priority)Math.Clamp(priorityInt, (int)Priority.Low, (int)Priority.High);
        }

        public LocalJob(string webSocketConversationId, Job job, IJsonWebSocket socket, int priorityInt, JobControllerOptions jobControllerOptions, ILogger logger)
        {
            WebSocketConversationId = webSocketConversationId;
            Job = job;
            WebSocket = socket;
            JobPriority = GetPriority(priorityInt);
            options = jobControllerOptions;
            this.logger = logger;
            WorkingFolder = Path.Combine(options.JobsRootFolder, job.Id.ToString());
            variableExpander = new VariableExpander(this);
            // Does nothing if the folder already exists, so a job whose id repeats gets the same
            // folder, including any files left in it.
            Directory.CreateDirectory(WorkingFolder);
        }

        public string ScriptExtension
        {
            get => ".scr";
        }


        /// <summary>
        /// Disposing hands the working folder to the platform cleaner; the socket and job are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            var cleaner = LocalEnvCleaner.Create(WorkingFolder, logger);
            cleaner.Cleanup();
        }


        /// <summary>
        /// Gets the AppBundle for the specific configuration (<paramref name="name"/>) at hand.
        /// </summary>
        /// <param name="name">The name of the appbundle for the configuration</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public Job.BoundDownloadable GetAppBundleAt(string name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the Argument at the specific key (<paramref name="name"/>) name.
        /// </summary>
        /// <param name="name">The name of the app bundle's argument</param>
        /// <returns>The argument, or null if not found.</returns>
        public IBoundArgument GetArgumentAt(string name)
        {
            // First throws InvalidOperationException when no key matches, and that becomes the
            // documented null. If keys repeat, the first match wins.
            try
            {
                return Job.BoundArguments.First(kv => kv.Key == name).Value;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the Setting at the specific key (<paramref name="name"/>).
        /// </summary>
        /// <param name="name">The name of the app bundle's setting</param>
        /// <returns>The setting or null if not found.</returns>
        public ISetting GetSettingAt(string name)
        {
            return Job.Settings.TryGetValue(name, out var setting) ? setting : null;
        }


        /// <summary>
        /// Gets the engine for this configuration
        /// </summary>
        /// <param name="name">The app bundle configuration name</param>
        /// <returns>The engine near which the execution is to take place.</returns>
        /// <exception cref="NotSupportedException"></exception>
        public Job.BoundDownloadableEngine GetEngineAt(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the path to the downloaded, or derived entity (<paramref name="name"/>)
        /// from the local configuration (<paramref name="arg"/>)
        /// </summary>
        /// <param name="name">The full name of the argument (e.g. input_rvtFile)</param>
        /// <param name="arg">The <see cref="StringArgument"/> form the app bundle</param>
        /// <returns>The file path, that holds the contents of the given content.</returns>
        public string GetPathFor(string name, StringArgument arg)
        {
            // The counter is shared by argument and setting files, so names stay unique within
            // this job: input_rvtFile then a setting named cfg_json give arg_0.rvtFile and
            // setting_1.json.
            var path = Path.Combine(WorkingFolder, $"arg_{counter++}{GetFileExtension(name)}");
            var content = variableExpander.ExpandVariables(arg.Value); //potentially resolve environment vars
            // The expanded text is written, not the raw value. Encoding.UTF8 makes
            // File.WriteAllText write a byte order mark first.
            File.WriteAllText(path, content, Encoding.UTF8);
            return path;
        }

        /// <summary>
        /// Gets the path to the downloaded or derived entity (<paramref name="name"/>)
        /// from the local configuration (<paramref name="arg"/>)
        /// </summary>
        /// <param name="name">The full name of the setting</param>
        /// <param name="arg">The <see cref="BoundXrefTreeArgument"/> for this run.</param>
        /// <returns>The file path that holds the contents of the given content</returns>
        public string GetPathFor(string name, BoundXrefTreeArgument arg)
        {
            // No file is written here; the XREF URL itself is turned into the path.
            return UriToFile(arg.Url);
        }

        /// <summary>
        /// Gets the path to the file that contents the data of this configuration's setting.
        /// </summary>
        /// <param name="name">The full name for setting</param>
        /// <param name="setting">The <see cref="StringSetting"/> for this run.</param>
        /// <returns>The file path that holds the contents of the given content</returns>
        public string GetPathFor(string name, StringSetting setting)
        {
            var path = Path.Combine(WorkingFolder, $"setting_{counter++}{GetFileExtension(name)}");
            var content = variableExpander.ExpandVariables(setting.Value); //potentially resolve environment vars
            File.WriteAllText(path, content, Encoding.UTF8);
            return path;
        }

        /// <summary>
        /// Gets the path to the downloaded or derived entity (<paramref name="name"/>)
        /// from the local configuration (<paramref name="setting"/>)
        /// </summary>
        /// <param name="name">The full name of the setting</param>
        /// <param name="setting">The <see cref="UrlSetting"/> for this run.</param>
        /// <returns>The file path that holds the contents of the given content</returns>
        public string GetPathFor(string name, UrlSetting setting)
        {
            return UriToFile(setting.Url);
        }

        /// <summary>
        /// Gets the path that holds the downloaded code binaries.
        /// </summary>
        /// <param name="name">The full name of the code</param>
        /// <param name="code">The code (e.g. AppBundle) for this command line</param>
        /// <returns>The file fullname with the downloaded binaries. </returns>
        /// <exception cref="NotImplementedException"></exception>
        public string GetPathFor(string name, Job.BoundDownloadable code)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the path that holds the sandbox binaries used to execute the
        /// code for this configuration.
        /// </summary>
        /// <param name="name">The configuration name</param>
        /// <param name="code">The code (e.g. AppBundle) for this command line</param>
        /// <returns>The full path to the folder that holds all the code's binaries</returns>
        public string GetPathFor(string name, Job.BoundDownloadableEngine code)
        {
            // Returned with a trailing separator so callers can append a file name directly.
            return AppendPathSeparator(options.EngineFolder);
        }

        private VariableExpander variableExpander;

        /// <summary>
        /// Uses the same expander as the argument and setting files, with this job as its context.
        /// </summary>
        internal string ExpandVariables(string content)
        {
            return variableExpander.ExpandVariables(content);
        }

        private static string UriToFile(Uri uri)
        {
            // Absolute URIs should refer to local files (XREFs are represented as local files).
            if (uri.IsAbsoluteUri)
            {
                return uri.LocalPath;
            }
            // Relative URIs are rarely used but used to simply refer to well known engines (i.e. "Revit/2023.0")
            return uri.ToString();
        }

        /// <summary>
        /// Adds one separator only when missing: C:\engines becomes C:\engines\ and C:\engines\ is
        /// unchanged. A path ending in the alternate separator still gets the primary one appended.
        /// </summary>
        private static string AppendPathSeparator(string folder)
        {
            return folder.EndsWith(Path.DirectorySeparatorChar) ? folder : $"{folder}{Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// Everything from the last underscore becomes the extension, with every underscore turned
        /// into a dot. input_rvtFile gives .rvtFile, a_b_c gives .c, a name without an underscore
        /// gives .dat, and a trailing underscore gives just ".".
        /// </summary>
        private static string GetFileExtension(string name)
        {
            var extension = ".dat";
            var p = name.LastIndexOf('_');
            if (p >= 0) extension = name.Substring(p).Replace('_', '.');
            return extension;
        }
    }
}
