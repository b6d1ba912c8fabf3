using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.StarlightXpress;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Cooler set point in °C, sent to the camera with the cooler's on/off state.
    /// </summary>
    internal class TargetTempFeature : FeatureBase, IDoubleFeature
    {
        private readonly SXCamera _camera;

        public TargetTempFeature(SXCamera camera) : base(ControlNames.TargetTemperature)
        {
            _camera = camera;
        }

        public double Minimum => -40;

        public double Maximum => 30;

        public double Value
        {
            get => _camera.TargetTemperature;
            set => _camera.TargetTemperature = System.Math.Max(Minimum, System.Math.Min(Maximum, value));
        }
    }
}
