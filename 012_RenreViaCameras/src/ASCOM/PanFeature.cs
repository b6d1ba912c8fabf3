/*
 * Exposes the horizontal start of an ASCOM camera's readout region as an integer pan feature.
 * Value keeps the requested offset and writes a clamped copy to StartX. Refresh recomputes the
 * range from the binned sensor width minus the current region width, so it must run after binning
 * or resolution changes.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using System;

namespace RenreVia.Cameras.ASCOM
{
    internal class PanFeature : FeatureBase, IIntFeature
    {
        private readonly global::ASCOM.DeviceInterface.ICameraV2 _camera;
        private readonly ResolutionPropertyControl _resolutionPropertyControl;
        private readonly IBinInformation _binInfo;
        private long _value;

        public PanFeature(global::ASCOM.DeviceInterface.ICameraV2 camera, ResolutionPropertyControl resolutionPropertyControl, IBinInformation binInfo) : base(ControlNames.Pan)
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
            get { return _value; }
            set
            {
                _value = value;
                // The camera gets the value clamped to 0 through Maximum - 4, while _value keeps
                // the raw request; with Maximum 100, setting 150 writes StartX 96.
                _camera.StartX = (int)(Math.Max(0, Math.Min((int)value, Maximum - 4)));
            }
        }

        public long Step
        {
            get { return 2; }
        }

        public override void Refresh()
        {
            Minimum = 0;
            // A 4000-pixel-wide sensor at BinX 2 with a 1280-wide region gives Maximum 720.
            Maximum = _camera.CameraXSize / _binInfo.BinX - _resolutionPropertyControl.GetSize().Width;
            Value = Math.Min(Value, Maximum);
        }
    }
}
