/*
 * Holds the cooler target temperature in degrees within a -30 to 30 range and exchanges it with
 * the camera in tenths of a degree.
 */
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class CoolerTargetFeature : FeatureBase, IDoubleFeature
    {
        private PelroliaCam _cam;
        private double _value;

        public CoolerTargetFeature(PelroliaCam cam) : base(ControlNames.TargetTemperature)
        {
            _cam = cam;
            IsAvailable = true;
            IsReadable = true;
            IsWritable = true;
            IsImplemented = true;
        }

        public double Minimum => -30;

        public double Maximum => 30;

        public double Value
        {
            get => _value;
            set => SetValue(value);
        }

        private void SetValue(double value)
        {
            // The cast truncates toward zero, so -12.34 is sent as -123 and a later Refresh reads
            // back -12.3.
            _cam.SetOption(PelroliaCam.eOPTION.OPTION_TECTARGET, (int)(value * 10));
            _value = value;
        }

        public override void ApplyValue()
        {
            SetValue(_value);
        }

        public override void Refresh()
        {
            // Replaces the cached value with the camera's, converting from tenths back to degrees.
            _value = _cam.GetOption(PelroliaCam.eOPTION.OPTION_TECTARGET) / 10.0;
        }
    }
}
