/*
 * Gain property that reads and writes the device's analog gain directly within a 1 to 1000 range;
 * values are cast to ushort when set.
 */
using RenreVia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.BriroBex.SDKWrapper;

namespace RenreVia.Cameras.BriroBex
{
    internal class GainIntFeature : BriroBexIntFeature, IIntFeature
    {
        public GainIntFeature(MyBriroBexCamera camera) : base(camera, ControlNames.Gain)
        {
        }

        public long Minimum => 1;
        public long Maximum => 1000;

        public long Value
        {
            get => _camera.GetAnalogGain();
            set => _camera.SetAnalogGain((ushort)value);
        }
    }
}
