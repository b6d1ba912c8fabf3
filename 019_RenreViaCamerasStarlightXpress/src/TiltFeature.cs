/*
 * Vertical start of the readout window, counted in binned rows, with a range that follows the
 * current resolution and binning. Refresh works out the range from sensor height, BinY and window
 * height, then writes the start to the camera. Setting Value sends a clamped start at once, but
 * keeps the requested value unclamped.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.StarlightXpress
{
    internal class TiltFeature : FeatureBase, IIntFeature
    {
        private readonly SXCamera _camera;
        private readonly BinCapableResolutionPropertyControl _resolutionPropertyControl;
        private readonly IBinInformation _binInfo;
        /// <summary>
        /// The last requested start; it can exceed what was sent, because only the copy sent to the
        /// camera is clamped.
        /// </summary>
        private long _value;
        public TiltFeature(SXCamera camera, BinCapableResolutionPropertyControl resolutionPropertyControl, IBinInformation binInfo) : base(ControlNames.Tilt)
        {
            _camera = camera;
            _resolutionPropertyControl = resolutionPropertyControl;
            _binInfo = binInfo;
            _value = camera.StartY;
        }

        public long Minimum { get; set; }
        
        public long Maximum { get; set; }

        public long Value
        {
            get => _value;
            set
            {
                if (value != _value)
                {
                    _value = value;
                    // Clamped to 0 through Maximum - 4: with Maximum 560, a value of 600 sends
                    // 556.
                    _camera.StartY = (short) (System.Math.Max(0, System.Math.Min((int) value, Maximum - 4)));                 
                }
            }
        }

        public long Step => 2;

        public override void Refresh()
        {
            Logger.LogStart();
            Minimum = 0;
            // A 1040-row sensor at bin 2 with a 240-row window gives 520 - 240 = 280.
            Maximum = _camera.CCDSize.Height / _binInfo.BinY - _resolutionPropertyControl.GetSize().Height;
            // This goes through the setter, which writes to the camera only if the value changed.
            Value = System.Math.Min(Value, Maximum);
            // A start restored before the range was known reached the camera as 0: send it again.
            _camera.StartY = (short) (System.Math.Max(0, System.Math.Min((int) _value, Maximum - 4)));
            Logger.LogEnd();
        }
    }
}
