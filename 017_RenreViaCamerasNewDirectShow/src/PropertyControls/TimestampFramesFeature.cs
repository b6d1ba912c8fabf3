/*
 * Turns a named on/off feature, which starts off, into settings on a frame filter and a sample
 * grabber callback; a null target is skipped.
 */
using RenreVia.Base;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.NewDirectShow.PropertyControls
{
	internal class TimestampFramesFeature : SimpleOnOffFeature
	{
		private readonly FrameFilter.IFrameFlt _frameFlt;
		private readonly SampleGrabberCallback _sampleGrabber;

		public TimestampFramesFeature(FrameFilter.IFrameFlt frameFlt, SampleGrabberCallback sampleGrabber) : base(ControlNames.TimestampFrames, false)
		{
			_frameFlt = frameFlt;
			_sampleGrabber = sampleGrabber;
		}

		protected override void ValueChanged()
		{
			var b = BoolValue;
			if (_frameFlt != null)
			{
				// The COM property takes an int, so true is sent as 1 and false as 0.
				_frameFlt.TimestampFrames = b ? 1 : 0;
			}
			if (_sampleGrabber != null)
			{
				this._sampleGrabber.TimestampFrames = b;
			}
		}
	}
}
