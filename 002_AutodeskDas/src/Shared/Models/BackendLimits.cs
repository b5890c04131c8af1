/*
 * Holds optional quotas for processing time in seconds and for total uncompressed app size in MB,
 * where null means not set. Merge layers one set over another field by field, and IsSubsetOf
 * checks that every set field agrees with another set. UpdateLimitProcessingTime validates a new
 * time limit and returns a copy instead of mutating. Unset fields are left out of the JSON.
 */
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models;

#pragma warning disable CA1724 // Type names should not match namespaces
#pragma warning disable SA1401 // Fields should be private

[JsonObject(MemberSerialization.OptIn)]
public class BackendLimits
{
    public BackendLimits()
    { }

    public BackendLimits(
        int? limitProcessingTimeSec = default,
        int? limitTotalUncompressedAppsSizeInMB = default)
    {
        LimitProcessingTimeSec = limitProcessingTimeSec;
        LimitTotalUncompressedAppsSizeInMB = limitTotalUncompressedAppsSizeInMB;
    }

    [JsonProperty(PropertyName = "limitProcessingTimeSec", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? LimitProcessingTimeSec { get; init; }

    [JsonProperty(PropertyName = "limitTotalUncompressedAppsSizeInMB", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? LimitTotalUncompressedAppsSizeInMB { get; init; }

    public static BackendLimits? Merge(BackendLimits? original, BackendLimits? other)
    {
        // Each field takes other's value when it is set, else original's; example: original (3600,
        // 500) and other (null, 800) give (3600, 800). A new object is returned even when both
        // inputs are null.
        return new BackendLimits(
            other?.LimitProcessingTimeSec ?? original?.LimitProcessingTimeSec,
            other?.LimitTotalUncompressedAppsSizeInMB ?? original?.LimitTotalUncompressedAppsSizeInMB);
    }

    public bool IsEmpty()
    {
        return LimitProcessingTimeSec == null
            && LimitTotalUncompressedAppsSizeInMB == null;
    }

    public bool IsSubsetOf(BackendLimits other)
    {
        if (other == null)
        {
            throw new ArgumentNullException(nameof(other));
        }

        // Null fields match anything and set fields must equal other's, so (null, 500) is a subset
        // of (3600, 500) but (1800, 500) is not.
        if ((LimitProcessingTimeSec == null || LimitProcessingTimeSec == other.LimitProcessingTimeSec)
            && (LimitTotalUncompressedAppsSizeInMB == null || LimitTotalUncompressedAppsSizeInMB == other.LimitTotalUncompressedAppsSizeInMB))
        {
            return true;
        }

        return false;
    }

    public BackendLimits UpdateLimitProcessingTime(int? limitsProcessingTime, int maximumProcessingTimeLimits, bool isAdmin)
    {
        if (LimitProcessingTimeSec == limitsProcessingTime)
        {
            return this;
        }

        if (limitsProcessingTime == null)
        {
            return this;
        }

        // && binds tighter than ||, so zero or negative always fails and values above the maximum
        // fail only for non-admins; with a maximum of 3600, 7200 throws for a user but is accepted
        // for an admin.
        if (limitsProcessingTime != null && limitsProcessingTime <= 0
            || limitsProcessingTime > maximumProcessingTimeLimits && !isAdmin)
        {
            throw new ArgumentException(
                $"should be positive number less than {maximumProcessingTimeLimits}s.",
                nameof(LimitProcessingTimeSec));
        }

        return new BackendLimits(limitsProcessingTime, LimitTotalUncompressedAppsSizeInMB);
    }
}
