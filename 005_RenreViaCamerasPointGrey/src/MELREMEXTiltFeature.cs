/*
 * Vertical twin of the pan feature: tilt is the ROI's Y offset, bounded by sensor height minus ROI
 * height and written through SetYOffset.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.PointGrey
{
    internal sealed class MELREMEXTiltFeature : FeatureBase, IIntFeature, IValueFeature<long>
    {
        private readonly ICameraModeHelper _modeHelper;
        private readonly MELREMEXResolutionControl _resolutionControl;
        private long _value;

        public MELREMEXTiltFeature(ICameraModeHelper modeHelper, MELREMEXResolutionControl resolutionControl) :
            base(ControlNames.Tilt)
        {
            _modeHelper = modeHelper;
            _resolutionControl = resolutionControl;
            // Runs with _value still 0, so unless Maximum is negative the offset stays 0 and
            // nothing is written.
            Refresh();
        }

        public long Minimum { get; private set; }
        public long Maximum { get; private set; }

        public long Value
        {
            get => _value;
            set
            {
                if (value != _value)
                {
                    _modeHelper.SetYOffset((int)value);
                    _value = value;
                }
            }
        }

        public long Step { get; private set; }

        public override void Refresh()
        {
            Minimum = 0;
            var szMax = _resolutionControl.GetSensorSize();
            var sz = _resolutionControl.GetSize();
            Maximum = szMax.Height - sz.Height;
            // A reported step below 1 is raised to 1, so the division below is never by zero. E.g.
            // with sensor height 1536 and ROI height 1200, Maximum is 336, and step 2 turns 101
            // into 100.
            Step = _modeHelper.GetOffsetStepSize().Height;
            if (Step < 1)
                Step = 1;

            var offset = Math.Min(Value, Maximum);
            offset = offset / Step * Step;
            Value = offset;
        }

    }
}
