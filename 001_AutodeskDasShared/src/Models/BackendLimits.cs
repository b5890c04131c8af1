/*
 * Holds optional processing limits, where a null limit means unset and is left out of the JSON.
 * Instances do not change after construction: Merge and UpdateLimitProcessTime build new objects
 * or return the same one, and IsEmpty and IsSubsetOf only compare the six values. The
 * parameterless constructor lets Json.NET create an instance and fill the private setters from the
 * opted-in properties.
 */
using Newtonsoft.Json;
using System;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BackendLimits
    {
        public BackendLimits()
        {
        }

        public BackendLimits(int? limitDownloads = null, int? limitUploads = null,
            int? limitDownloadSizeMB = null, int? limitUploadSizeMB = null,
            int? limitProcessingTimeSec = null, int? limitTotalUncompressedAppsSizeInMB = null)
        {
            LimitDownloads = limitDownloads;
            LimitUploads = limitUploads;
            LimitDownloadSizeMB = limitDownloadSizeMB;
            LimitUploadSizeMB = limitUploadSizeMB;
            LimitProcessingTimeSec = limitProcessingTimeSec;
            LimitTotalUncompressedAppsSizeInMB = limitTotalUncompressedAppsSizeInMB;
        }

        [JsonProperty(PropertyName = "limitDownloads", NullValueHandling = NullValueHandling.Ignore)]
        public int? LimitDownloads { get; private set; }

        [JsonProperty(PropertyName = "limitUploads", NullValueHandling = NullValueHandling.Ignore)]
        public int? LimitUploads { get; private set; }

        [JsonProperty(PropertyName = "limitDownloadSizeMB", NullValueHandling = NullValueHandling.Ignore)]
        public int? LimitDownloadSizeMB { get; private set; }

        [JsonProperty(PropertyName = "limitUploadSizeMB", NullValueHandling = NullValueHandling.Ignore)]
        public int? LimitUploadSizeMB { get; private set; }

        [JsonProperty(PropertyName = "limitProcessingTimeSec", NullValueHandling = NullValueHandling.Ignore)]
        public int? LimitProcessingTimeSec { get; private set; }

        [JsonProperty(PropertyName = "limitTotalUncompressedAppsSizeInMB", NullValueHandling = NullValueHandling.Ignore)]
        public int? LimitTotalUncompressedAppsSizeInMB { get; private set; }

        public static BackendLimits Merge(BackendLimits original, BackendLimits other)
        {
            // Each limit takes its value from other when set, else from original. For example,
            // original {downloads 5, uploads 3} and other {downloads 10} give {downloads 10,
            // uploads 3}. Either argument may be null, and both null gives an empty instance.
            return new BackendLimits(limitDownloads: other?.LimitDownloads ?? original?.LimitDownloads,
                    limitUploads: other?.LimitUploads ?? original?.LimitUploads,
                    limitDownloadSizeMB: other?.LimitDownloadSizeMB ?? original?.LimitDownloadSizeMB,
                    limitUploadSizeMB: other?.LimitUploadSizeMB ?? original?.LimitUploadSizeMB,
                    limitProcessingTimeSec: other?.LimitProcessingTimeSec ?? original?.LimitProcessingTimeSec,
                    limitTotalUncompressedAppsSizeInMB: other?.LimitTotalUncompressedAppsSizeInMB ?? original?.LimitTotalUncompressedAppsSizeInMB);
        }

        public bool IsEmpty() =>
            !LimitDownloads.HasValue &&
            !LimitDownloadSizeMB.HasValue &&
            !LimitProcessingTimeSec.HasValue &&
            !LimitTotalUncompressedAppsSizeInMB.HasValue &&
            !LimitUploads.HasValue &&
            !LimitUploadSizeMB.HasValue;

        public bool IsSubsetOf(BackendLimits other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            // Unset limits here match anything, and set ones must equal other's exactly. So
            // {downloads 5} is a subset of {downloads 5, uploads 2} but not of {downloads 6}.
            return (!LimitDownloads.HasValue || LimitDownloads == other.LimitDownloads) &&
                (!LimitDownloadSizeMB.HasValue || LimitDownloadSizeMB == other.LimitDownloadSizeMB) &&
                (!LimitProcessingTimeSec.HasValue || LimitProcessingTimeSec == other.LimitProcessingTimeSec) &&
                (!LimitTotalUncompressedAppsSizeInMB.HasValue || LimitTotalUncompressedAppsSizeInMB == other.LimitTotalUncompressedAppsSizeInMB) &&
                (!LimitUploads.HasValue || LimitUploads == other.LimitUploads) &&
                (!LimitUploadSizeMB.HasValue || LimitUploadSizeMB == other.LimitUploadSizeMB);
        }

        public BackendLimits UpdateLimitProcessTime(int? limitsProcessingTime, int maximumProcessingTimeLimits, bool isAdmin)
        {
            // This also covers both values being null, which returns this instance unchanged.
            if (LimitProcessingTimeSec == limitsProcessingTime)
            {
                return this;
            }
            else if (limitsProcessingTime != null)
            {
                // Zero or a negative value is always refused, a value above the maximum is refused
                // only for non-admins, and exactly the maximum passes. For example, with a maximum
                // of 3600, a value of 7200 throws for a non-admin but is accepted for an admin.
                if (limitsProcessingTime <= 0 || (limitsProcessingTime > maximumProcessingTimeLimits && !isAdmin))
                {
                    throw new ArgumentException($"should be positive number less than {maximumProcessingTimeLimits}s.", nameof(LimitProcessingTimeSec));
                }
                // All other limits are carried over unchanged into the new instance.
                return new BackendLimits(LimitDownloads, LimitUploads, LimitDownloadSizeMB, LimitUploadSizeMB, limitsProcessingTime, LimitTotalUncompressedAppsSizeInMB);
            }
            else
            {
                // A null request keeps the current limit, so this method cannot clear an existing
                // processing time limit.
                return this;
            }
        }
    }
}
