/*
 * Horizontal pan of the readout window. The value is the X offset, clamped to the gap between the
 * maximum and current window widths and written straight into the control's Offset while keeping
 * Y.
 */
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    class PelroliaPanFeature : PelroliaPanFeatureBase
    {
        private long _value = 0;

        public PelroliaPanFeature(PelroliaResolutionPanTiltControl PelroliaResolutionPanTiltControl) : base(PelroliaResolutionPanTiltControl) { }

        public override PropertyName Name => ControlNames.Pan;
        public override long Maximum => _PelroliaResolutionPanTiltControl.MaximumSize.Width - _PelroliaResolutionPanTiltControl.Size.Width;

        public override long Value
        {
            get => _value;
            set
            {
                _value = value;
                if (_value > Maximum)
                {
                    _value = Maximum;
                }
                if (_value < 0)
                {
                    _value = 0;
                }
                _PelroliaResolutionPanTiltControl.Offset = new Point((int)_value, _PelroliaResolutionPanTiltControl.Offset.Y);
            }

        }

        public override void Refresh()
        {
            // Recentres the window; for example, widths 4000 and 1000 give a Maximum of 3000 and
            // an offset of 1500.
            Value = Maximum / 2;
        }
    }
}
