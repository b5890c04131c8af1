/*
 * Percent limits for CPU and working set, both defaulting to 100.
 */
namespace Autodesk.Das.Local
{
    internal class RateLimitsOptions
    {
        public uint CpuRate { get; set; } = 100;            // %
        public uint MaxWorkingSetRate { get; set; } = 100;  // %
    }
}
