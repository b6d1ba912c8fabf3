/*
 * Event data that carries the progress info to show when a capture starts.
 */
#region

using System;

#endregion

namespace RenreVia.Models
{
	public class CaptureStartingEventArgs : EventArgs
	{
		public CaptureProgressInfo ProgressInfo { get; set; }
	}
}
