/*
 * Bundles the job id, command line, working folder and environment variables needed to start a
 * process.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Das.Shared.Models;

namespace Autodesk.Das.Local
{
    public record JobParametersToRunProcess(SimpleId Id, string Command, string WorkingFolder, Dictionary<string, string> EnvVars);
}
