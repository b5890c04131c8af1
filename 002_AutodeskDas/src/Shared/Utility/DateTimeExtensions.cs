using Microsoft.Extensions.Logging;

namespace Autodesk.Das.Shared.Utility;

public static class DateTimeExtensions
{
    /// <summary>
    /// Seconds from start to this end. A missing end or start gives 0 and a warning naming the
    /// context.
    /// </summary>
    public static double CalculateDuration(this DateTime? end, DateTime? start, ILogger logger, string contextInfo)
    {
        if (end == null || start == null)
        {
            logger?.LogWarning("Cannot calculate a duration for {ContextInfo}: a time is missing.", contextInfo);
            return 0;
        }

        return (end.Value - start.Value).TotalSeconds;
    }

    /// <summary>
    /// An unset time, DateTime.MinValue, becomes null; any other value is kept.
    /// </summary>
    public static DateTime? Reset(this DateTime? value)
    {
        return value == DateTime.MinValue ? null : value;
    }
}
