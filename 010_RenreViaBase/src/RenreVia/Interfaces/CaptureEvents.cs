/*
 * Defines event data and the status shown while capturing. The status includes an estimate of how
 * far through the current exposure the device is, tracked by a FrameInfo that remembers when the
 * frame total last changed.
 */
using System;
using RenreVia.Interfaces;

namespace RenreVia.Interfaces
{
	public class ErrorMsgEventArgs : EventArgs
	{
		public string Message;
	}

	public class CaptureEventArgs : EventArgs
	{
		public CaptureEvents CaptureEvent;
	}

	public class FrameInfo
	{
		public double Duration;

		public DateTime LastFrameChangeTime = DateTime.MaxValue;

		public int LastFrameTotal = Int32.MaxValue;
	}

	public class DeviceStatus
	{
		public string Message { get; set; }
		public int CapturedFrames { get; set; }
		public int? DroppedFrames { get; set; }
		public TimeSpan? Elapsed { get; set; }
		public int? AverageFrameSize { get; set; }
		public double? TargetFrameRate { get; set; }
		public double? FrameCompletePercent { get; set; }

		public void UpdateEstimatedFramePercent(FrameInfo frameInfo)
		{
			var total = this.CapturedFrames + ((this.DroppedFrames != null) ? this.DroppedFrames.Value : 0);
			var nowTime = DateTime.Now;

			var elapsed = (DateTime.Now - frameInfo.LastFrameChangeTime);
			if (frameInfo.Duration > 1)
			{
				// The result is capped at 100. With a learned duration of 10 s, 4 s elapsed gives
				// 40, and 12 s gives 100.
				this.FrameCompletePercent = 100 * elapsed.TotalSeconds / Math.Max(elapsed.TotalSeconds, frameInfo.Duration);
				if (String.IsNullOrEmpty(this.Message))
					this.Message = "Exposure ~ " + frameInfo.Duration.ToString("G2") + "s";				
			}

			if (frameInfo.LastFrameTotal != total)
			{
				// A new captured-plus-dropped total means a frame has ended, so the time since the
				// last change becomes the next duration estimate.
				frameInfo.LastFrameTotal = total;
				frameInfo.LastFrameChangeTime = nowTime;
				frameInfo.Duration = elapsed.TotalSeconds;
			}
		}
	}
}
