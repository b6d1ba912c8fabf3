/*
 * Keeps the horizontal start of the capture area and sends it to the camera as StartX, bounded by
 * how far the current output width fits inside the binned sensor width. Refresh has to run after
 * the bin or output size changes, because the setter clamps with whatever Maximum held before.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.StarlightXpress;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Horizontal start of the capture area, in binned pixels (TiltFeature's twin for columns).
    /// </summary>
    internal class PanFeature : FeatureBase, IIntFeature
    {
        private readonly SXCamera _camera;
        private readonly BinCapableResolutionPropertyControl _resolutionPropertyControl;
        private readonly IBinInformation _binInfo;
        private long _value;

        public PanFeature(SXCamera camera, BinCapableResolutionPropertyControl resolutionPropertyControl, IBinInformation binInfo) : base(ControlNames.Pan)
        {
            _camera = camera;
            _resolutionPropertyControl = resolutionPropertyControl;
            _binInfo = binInfo;
            _value = camera.StartX;
        }

        public long Minimum { get; set; }

        public long Maximum { get; set; }

        public long Value
        {
            get => _value;
            set
            {
                // Only a changed value reaches the camera, and the stored value is not clamped, so
                // it can exceed Maximum while the camera gets the clamped one.
                if (value != _value)
                {
                    _value = value;
                    _camera.StartX = (short) System.Math.Max(0, System.Math.Min(value, Maximum));
                }
            }
        }

        public long Step => 2;

        public override void Refresh()
        {
            Logger.LogStart();
            Minimum = 0;
            // For example, a 1392-pixel-wide sensor at bin 2 is 696 binned columns; with an output
            // width of 640 the start can run from 0 to 56. A wider output makes Maximum negative,
            // and the camera is then sent 0.
            Maximum = _camera.CCDSize.Width / _binInfo.BinX - _resolutionPropertyControl.GetSize().Width;
            Value = System.Math.Min(Value, Maximum);
            // A start restored before the range was known reached the camera as 0: send it again.
            _camera.StartX = (short) System.Math.Max(0, System.Math.Min(_value, Maximum));
            Logger.LogEnd();
        }
    }
}
