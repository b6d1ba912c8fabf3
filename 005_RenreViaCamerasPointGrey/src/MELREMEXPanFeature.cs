/*
 * Exposes the horizontal ROI offset as an integer pan feature. Its range is recomputed from the
 * sensor and current ROI widths, and changes are sent to the camera through the mode helper's
 * SetXOffset.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.PointGrey
{
    internal sealed class MELREMEXPanFeature : FeatureBase, IIntFeature, IValueFeature<long>
    {
        private readonly ICameraModeHelper _modeHelper;
        private readonly MELREMEXResolutionControl _resolutionControl;
        private long _value;

        public MELREMEXPanFeature(ICameraModeHelper modeHelper, MELREMEXResolutionControl resolutionControl) :
            base(ControlNames.Pan)
        {
            _modeHelper = modeHelper;
            _resolutionControl = resolutionControl;
            Refresh();
        }

        public long Minimum { get; private set; }
        public long Maximum { get; private set; }

        public long Value
        {
            get => _value;
            set
            {
                // Only a changed value reaches the camera, so when Refresh reassigns the same
                // offset no write is made.
                if (value != _value)
                {
                    _modeHelper.SetXOffset((int)value);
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
            Maximum = szMax.Width - sz.Width;
            Step = _modeHelper.GetOffsetStepSize().Width;
            if (Step < 1)
                Step = 1;

            // Clamps to the free width, then rounds down to the offset step. E.g. with sensor
            // width 2048 and ROI width 1600, Maximum is 448, and with step 32 an offset of 300
            // becomes 288.
            var offset = Math.Min(Value, Maximum);
            offset = offset / Step * Step;
            Value = offset;
        }

    }
}
