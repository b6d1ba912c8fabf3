/*
 * Wraps a frame rate limit feature in a discrete-value property control under the frame rate ID,
 * and exposes the feature's seconds between frames.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class FrameRateLimitControl : DiscreteValuePropertyControl
    {
        public FrameRateLimitControl(IPreviewControl previewControl) : base(new FrameRateLimitFeature(), previewControl)
        {
            Id = CommonPropertyIDs.FrameRate;
        }

        public double FrameInterval => ((FrameRateLimitFeature)MainFeature).FrameInterval;
    }
}
