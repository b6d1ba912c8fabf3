/*
 * Plain data holder for a frame's duration, last frame change time and frame total.
 */
using System;

namespace RenreVia.Base.Interfaces
{
	public class FrameInfo
	{
		public double Duration;

		public DateTime LastFrameChangeTime = DateTime.MaxValue;

		public int LastFrameTotal = int.MaxValue;
	}
}
