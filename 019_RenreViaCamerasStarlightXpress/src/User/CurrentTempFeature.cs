/*
 * Exposes the camera's sensor temperature as a read-only double feature; the constructor takes one
 * reading and each Refresh takes another, so Value shows the last reading, not a live one.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.StarlightXpress;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Sensor temperature in °C as the camera reports it; read only.
    /// </summary>
    internal class CurrentTempFeature : FeatureBase, IDoubleFeature
    {
        private readonly SXCamera _camera;
        private double _value;

        public CurrentTempFeature(SXCamera camera) : base(ControlNames.Temperature)
        {
            _camera = camera;
            IsWritable = false;
            _value = camera.CurrentTemperature;
        }

        public double Minimum => -60;

        public double Maximum => 60;

        public double Value
        {
            get => _value;
            // Writes are dropped silently instead of throwing.
            set { }
        }

        public override void Refresh()
        {
            _value = _camera.CurrentTemperature;
        }
    }
}
