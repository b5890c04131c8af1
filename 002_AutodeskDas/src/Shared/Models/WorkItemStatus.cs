/*
 * A snapshot of a work item's state: id, status, progress, report and debug-info links, and timing
 * and resource statistics. Status, progress and links change only through the copy constructor,
 * the refresh methods and Cancel. The nested Statistics turns recorded timestamps and counters
 * into a dictionary of named metrics. JSON field names are kept as public constants.
 */
using Autodesk.Das.Shared.Models.DesignAutomation;
using Autodesk.Das.Shared.Swagger;
using Autodesk.Das.Shared.Utility;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Autodesk.Das.Shared.Models
{
	// Describes the current status at the time of an API request.
	[JsonObject(MemberSerialization.OptIn)]
	public class WorkItemStatus : ItemWithId<SimpleId>
	{
		/// <summary>
		/// Copies every field, including Progress, which the other constructors never set. Stats is
		/// shared by reference, so Normalize or NullifyHeuristics on the copy also change the
		/// original.
		/// </summary>
		public WorkItemStatus(WorkItemStatus workItemStatus) : base(workItemStatus.Id)
		{
			this.Status = workItemStatus.Status;
			Progress = workItemStatus.Progress;
			ReportUrl = workItemStatus.ReportUrl;
			DebugInfoUrl = workItemStatus.DebugInfoUrl;
			Stats = workItemStatus.Stats;
		}

		/// <summary>
		/// Json.NET builds instances through this form. debugInfoUrl and progress, which are not
		/// parameters, are then filled in through their private setters.
		/// </summary>
		[JsonConstructor]
		public WorkItemStatus(SimpleId id, Status status, Uri reportUrl, Statistics stats) : this(id, status, reportUrl, null, stats)
		{
		}

		public WorkItemStatus(SimpleId id, Status status, Uri reportUrl, Uri debugInfoUrl, Statistics stats) : base(id)
		{
			this.Status = status;
			ReportUrl = reportUrl;
			DebugInfoUrl = debugInfoUrl;
			Stats = stats;
		}

		[JsonProperty(PropertyName = StatusProperty, Required = Required.Always)]
		public Status Status { get; private set; }

		[JsonProperty(PropertyName = ProgressProperty, Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Progress { get; private set; }

		[JsonProperty(PropertyName = ReportUrlProperty, Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Uri ReportUrl { get; private set; }

		[JsonProperty(PropertyName = DebugInfoUrlProperty, Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Uri DebugInfoUrl { get; private set; }

		[JsonProperty(PropertyName = StatsProperty, Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Statistics Stats { get; init; }

		public const string ProgressProperty = "progress";
		public const string ReportUrlProperty = "reportUrl";
		public const string DebugInfoUrlProperty = "debugInfoUrl";
		public const string StatsProperty = "stats";
		public const string StatusProperty = "status";

		/// <summary>
		/// Done means the numeric status is at or above Success, so this depends on the declaration
		/// order of Status.
		/// </summary>
		public bool IsDone => this.Status >= Models.Status.Success;

		/// <summary>
		/// Five statuses count as failure, Cancelled among them. Success and every unlisted value
		/// do not.
		/// </summary>
		public bool IsFailed => this.Status switch
		{
			Models.Status.Failed => true,
			Models.Status.Cancelled => true,
			Models.Status.FailedDownload => true,
			Models.Status.FailedInstructions => true,
			Models.Status.FailedUpload => true,
			_ => false
		};

		/// <summary>
		/// Replaces the report link in place. Passing null drops reportUrl from the serialized
		/// output.
		/// </summary>
		public void RefreshReportUrl(Uri url)
		{
			ReportUrl = url;
		}

		public void RefreshDebugInfoUrl(Uri url)
		{
			DebugInfoUrl = url;
		}

		/// <summary>
		/// Moves to Cancelled and clears progress. Since Cancelled is a failed value, IsFailed
		/// becomes true afterwards.
		/// </summary>
		public void Cancel()
		{
			this.Status = Models.Status.Cancelled;
			Progress = null;
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class Statistics
		{
			/// <summary>
			/// The first two constants are JSON field names. The rest are the metric keys that
			/// GetStatistics returns.
			/// </summary>
			public const string TimeQueuedProperty = "timeQueued";
			public const string TimeFinishedProperty = "timeFinished";
			public const string QueueTime = nameof(QueueTime);
			public const string DownloadingTime = nameof(DownloadingTime);
			public const string UploadingTime = nameof(UploadingTime);
			public const string ProcessingTime = nameof(ProcessingTime);
			public const string DownloadedBytes = nameof(DownloadedBytes);
			public const string UploadedBytes = nameof(UploadedBytes);
			public const string RamPeakMegabytes = nameof(RamPeakMegabytes);
			public const string CPUPeakPercent = nameof(CPUPeakPercent);

			/// <summary>
			/// Only timeQueued is required, and every other timestamp and counter defaults to null.
			/// peakRam lands in MegabytesPeakRam, and TimeFinished starts null until
			/// UpdateTimeFinished sets it.
			/// </summary>
			public Statistics(DateTime timeQueued, DateTime? timeDownloadStarted = null, DateTime? timeInstructionsStarted = null, DateTime? timeInstructionsEnded = null, DateTime? timeUploadEnded = null, long? bytesDownloaded = null, long? bytesUploaded = null, long? peakRam = null, double? percentPeakCPU = null)
			{
				this.TimeQueued = timeQueued;
				this.TimeDownloadStarted = timeDownloadStarted;
				this.TimeInstructionsStarted = timeInstructionsStarted;
				this.TimeInstructionsEnded = timeInstructionsEnded;
				this.TimeUploadEnded = timeUploadEnded;
				this.BytesDownloaded = bytesDownloaded;
				this.BytesUploaded = bytesUploaded;
				this.MegabytesPeakRam = peakRam;
				this.PercentPeakCPU = percentPeakCPU;
				this.TimeFinished = null;
			}

			[JsonProperty(PropertyName = TimeQueuedProperty, Required = Required.Default,
				DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate, NullValueHandling = NullValueHandling.Ignore)]
			[DefaultValue(typeof(DateTime), "")]
			public DateTime TimeQueued { get; init; }

			[JsonProperty(PropertyName = "timeDownloadStarted", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public DateTime? TimeDownloadStarted { get; private set; }

			[JsonProperty(PropertyName = "timeInstructionsStarted", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public DateTime? TimeInstructionsStarted { get; private set; }

			[JsonProperty(PropertyName = "timeInstructionsEnded", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public DateTime? TimeInstructionsEnded { get; private set; }

			[JsonProperty(PropertyName = "timeUploadEnded", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public DateTime? TimeUploadEnded { get; private set; }

			[JsonProperty(PropertyName = TimeFinishedProperty, Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public DateTime? TimeFinished
			{
				get;
				private set;
			}

			[JsonProperty(PropertyName = "bytesDownloaded", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public long? BytesDownloaded { get; init; }

			[JsonProperty(PropertyName = "bytesUploaded", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public long? BytesUploaded { get; init; }

			[SwaggerInternal]
			[JsonProperty(PropertyName = "megabytesPeakRam", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public long? MegabytesPeakRam { get; private set; }

			[SwaggerInternal]
			[JsonProperty(PropertyName = "percentPeakCPU", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
			public double? PercentPeakCPU { get; private set; }

			/// <summary>
			/// Each duration falls back to later timestamps when a stage was never recorded. With
			/// all stamps present: queue time spans queued to download start, download spans
			/// download start to instructions start, and upload spans instructions end to upload
			/// end. Processing spans download start to upload end.
			/// </summary>
			public System.Collections.Generic.Dictionary<string, double> GetStatistics(ILogger logger, string contextInfo)
			{
				// Example: if only TimeQueued and TimeFinished are set, queue time runs from
				// queued to finished. The download, upload and processing calls then all receive
				// TimeFinished as both start and end.
				double timeInQueue = (TimeDownloadStarted ?? TimeUploadEnded ?? TimeFinished)
					.CalculateDuration(TimeQueued, logger, contextInfo);
				double downloadTime = (TimeInstructionsStarted ?? TimeUploadEnded ?? TimeFinished)
					.CalculateDuration(TimeDownloadStarted ?? TimeUploadEnded ?? TimeFinished, logger, contextInfo);

				// Some scenarios do have a missing TimeUploadEnded, so we will use TimeFinished instead.
				double uploadingTime = (TimeUploadEnded ?? TimeFinished)
					.CalculateDuration(TimeInstructionsEnded ?? TimeUploadEnded ?? TimeFinished, logger, contextInfo);
				double processingTime = (TimeUploadEnded ?? TimeFinished)
					.CalculateDuration(TimeDownloadStarted ?? TimeUploadEnded ?? TimeFinished, logger, contextInfo);
				// Missing counters report 0 rather than being left out, so the result always holds
				// the same eight keys, with byte counts widened to double.
				double bytesDownloaded = BytesDownloaded.HasValue ? BytesDownloaded.Value : 0;
				double bytesUploaded = BytesUploaded.HasValue ? BytesUploaded.Value : 0;
				double megabytesPeakRam = MegabytesPeakRam.HasValue ? MegabytesPeakRam.Value : 0;
				double percentPeakCPU = PercentPeakCPU.HasValue ? PercentPeakCPU.Value : 0;

				return new System.Collections.Generic.Dictionary<string, double> {
					{ QueueTime, timeInQueue },
					{ DownloadingTime, downloadTime },
					{ UploadingTime, uploadingTime },
					{ DownloadedBytes, bytesDownloaded },
					{ UploadedBytes, bytesUploaded },
					{ ProcessingTime, processingTime },
					{ RamPeakMegabytes, megabytesPeakRam },
					{ CPUPeakPercent, percentPeakCPU },
				};
			}

			/// <summary>
			/// Passes the four intermediate timestamps through the Reset extension. TimeQueued and
			/// TimeFinished are left untouched.
			/// </summary>
			public void Normalize()
			{
				TimeDownloadStarted = TimeDownloadStarted.Reset();
				TimeInstructionsStarted = TimeInstructionsStarted.Reset();
				TimeInstructionsEnded = TimeInstructionsEnded.Reset();
				TimeUploadEnded = TimeUploadEnded.Reset();
			}

			/// <summary>
			/// Sets or clears the finish time that GetStatistics falls back to when earlier stage
			/// stamps are missing.
			/// </summary>
			public void UpdateTimeFinished(DateTime? finishedTime)
			{
				TimeFinished = finishedTime;
			}

			/// <summary>
			/// Clears the peak RAM and CPU readings, so JSON omits them as null and GetStatistics
			/// reports both as 0.
			/// </summary>
			public void NullifyHeuristics()
			{
				MegabytesPeakRam = null;
				PercentPeakCPU = null;
			}
		}
	}
}
