/*
 * Read-only temperature feature that caches the camera's raw reading scaled by 0.1 on each
 * Refresh; Value returns that cached number.
 */
namespace RenreVia.Cameras.Pelrolia
{
    using RenreVia.Base;
    using RenreVia.Base.Features;
    using RenreVia.Base.PropertyControls;
    using System;
    using PInvoke.Pelrolia;

    internal class TemperatureFeature : FeatureBase, IDoubleFeature
    {
        private readonly PelroliaCam _cam;
        private double _value;

        public TemperatureFeature(PelroliaCam cam) :
             base(ControlNames.Temperature)
        {
            _cam = cam;
            IsAvailable = true;
            IsReadable = true;
            IsWritable = false;
            IsImplemented = true;
        }

        public double Minimum => -50.0;
        public double Maximum => 50.0;

        public double Value
        {
            get { return _value; }
            // Writing is unsupported, matching IsWritable = false.
            set { throw new NotSupportedException(); }
        }

        public override void Refresh()
        {
            // A raw reading of 235 becomes 23.5; Minimum and Maximum do not clamp it.
            _value = _cam.Temperature * 0.1;
        }
    }
}
