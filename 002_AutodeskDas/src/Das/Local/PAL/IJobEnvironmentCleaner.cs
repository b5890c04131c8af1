/*
 * Declares one parameterless Cleanup operation; implementations decide what gets removed.
 */
namespace Das.Local.PAL
{
    internal interface IJobEnvironmentCleaner
    {
        void Cleanup();
    }
}
