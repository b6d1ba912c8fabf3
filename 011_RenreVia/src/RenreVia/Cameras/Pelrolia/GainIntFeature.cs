/*
 * Exposes the camera's analogue gain as an integer feature whose range comes from the camera,
 * caching the last value written.
 */
using System;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class GainIntFeature : IntFeatureBase
    {
        private readonly PelroliaCam _cam;
        private UInt16 _value;

        public GainIntFeature(PelroliaCam cam) : base(ControlNames.AnalogueGain, () => true)
        {
            _cam = cam;
            Initialize(_cam.GetExpoAGainRange());
            _value = _cam.ExpoAGain;
        }

        public override long Value
        {
            get => _value;
            // The cast to UInt16 keeps only the low 16 bits, and that result goes to both the
            // camera and the cache.
            set => _value = _cam.ExpoAGain = (UInt16)value;
        }

        public override void ApplyValue()
        {
            _cam.ExpoAGain = _value;
        }

    }
}
