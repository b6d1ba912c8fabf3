/*
 * Exposes the vertical start of an ASCOM camera's readout region as an integer tilt feature. Value
 * keeps the requested offset and writes a clamped copy to StartY. Refresh recomputes the range
 * from the binned sensor height minus the current region height, so it must run after binning or
 * resolution changes.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using System;

namespace RenreVia.Cameras.ASCOM
{
    internal class TiltFeature : FeatureBase, IIntFeature
    {
        private readonly global::ASCOM.DeviceInterface.ICameraV2 _camera;
        private readonly ResolutionPropertyControl _resolutionPropertyControl;
        private readonly IBinInformation _binInfo;
        private long _value;

        public TiltFeature(global::ASCOM.DeviceInterface.ICameraV2 camera, ResolutionPropertyControl resolutionPropertyControl, IBinInformation binInfo) : base(ControlNames.Tilt)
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
            get { return _value; }
            set
            {
                _value = value;
                // The camera gets the value clamped to 0 through Maximum - 4, while _value keeps
                // the raw request; with Maximum 60, setting 80 writes StartY 56.
                _camera.StartY = (int)(Math.Max(0, Math.Min((int)value, Maximum - 4)));
            }
        }

        public long Step
        {
            get { return 2; }
        }

        public override void Refresh()
        {
            Minimum = 0;
            // A 3000-pixel-tall sensor at BinY 2 with a 720-high region gives Maximum 780.
            Maximum = _camera.CameraYSize / _binInfo.BinY - _resolutionPropertyControl.GetSize().Height;
            Value = Math.Min(Value, Maximum);
        }
    }
}
