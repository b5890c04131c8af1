/*
 * Two states a tracked process can be in: Running or Suspended.
 */
namespace Das.Local.PAL
{
    public enum ProcessState
    {
        Running,
        Suspended
    }
}
