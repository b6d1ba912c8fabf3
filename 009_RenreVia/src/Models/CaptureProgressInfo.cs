#region

using System;
using RenreVia.Properties;
using RenreVia.UI;

#endregion

namespace RenreVia.Models
{
	/// <summary>
	/// Provides info to update the progress display for
	/// an active capture
	/// </summary>
	public class CaptureProgressInfo
	{
		public CaptureProgressInfo(CaptureLimitConfiguration limits, int capturedSoFar, double exposureSeconds)
		{
			// Only valid for frame-limited captures, any other limit type throws.
			if (limits.CaptureLimitType != CaptureLimitType.FrameLimited) throw new InvalidOperationException();
			int left = limits.CaptureLimitValue - capturedSoFar;
			Text = string.Format(Resources.RenreViaModel_RunCapture_Frames_left__0_,
                capturedSoFar, limits.CaptureLimitValue, FormatETA((int) (exposureSeconds*left)));
			Value = capturedSoFar;
			MaxValue = limits.CaptureLimitValue;
		}

		public CaptureProgressInfo(CaptureLimitConfiguration limits, TimeSpan elapsedSoFar)
		{
			if (limits.CaptureLimitType != CaptureLimitType.TimeLimited) throw new InvalidOperationException();
			// Elapsed time is truncated to whole seconds, so 9.9 s counts as 9 s.
			int left = limits.CaptureLimitValue - (int) elapsedSoFar.TotalSeconds;
			Text = string.Format(Resources.RenreViaModel_RunCapture_Time_left___0_, SecondsToDisplayString(left), FormatETA(left));
			Value = (int) elapsedSoFar.TotalSeconds;
			MaxValue = limits.CaptureLimitValue;
		}

		public CaptureProgressInfo()
		{
			// no-op ctor for XMLSerializer
		}

		private static string FormatETA(int secondsToGo)
		{
			return FormatETA(TimeSpan.FromSeconds(secondsToGo));
		}

		private static string FormatETA(TimeSpan togo)
		{
			// Uses local time, so the ETA is shown in the user's clock.
			return (DateTime.Now + togo).ToShortTimeString();
		}

		private static string SecondsToDisplayString(int seconds)
		{
			var t = TimeSpan.FromSeconds(seconds);
			// Hours are shown only when non-zero, e.g. 3725 s gives 1:02:05 and 125 s gives 02:05;
			// whole days are not shown.
			return t.Hours > 0
				? $"{t.Hours}:{t.Minutes:00}:{t.Seconds:00}"
				: $"{t.Minutes:00}:{t.Seconds:00}";
		}

		/// <summary>
		/// Used for the Time or Frames left label
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Used for the progress bar value
		/// </summary>
		public int Value { get; set; }

		/// <summary>
		/// Used for the progress bar maximum
		/// </summary>
		public int? MaxValue { get; set; }
	}
}
