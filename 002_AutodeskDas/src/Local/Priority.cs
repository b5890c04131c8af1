/*
 * Three priority levels with underlying values 0, 1 and 2 for Low, Normal and High.
 */
namespace Autodesk.Das.Local
{
    public enum Priority
    {
        Low,
        Normal,
        High
    }
}
