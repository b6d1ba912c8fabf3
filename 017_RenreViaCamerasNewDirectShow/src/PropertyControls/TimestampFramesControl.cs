/*
 * Puts the frame-timestamp on/off setting under the common Timestamp ID as a discrete property
 * control, wrapping a TimestampFramesFeature that passes changes to the filter and the grabber.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.NewDirectShow.PropertyControls
{
	internal class TimestampFramesControl : DiscreteValuePropertyControl
	{
		public TimestampFramesControl(IPreviewControl previewControl, FrameFilter.IFrameFlt frameFlt, SampleGrabberCallback sampleGrabber)
			: base(new TimestampFramesFeature(frameFlt, sampleGrabber), previewControl, false)
		{
			Id = CommonPropertyIDs.Timestamp;
		}
	}
}
