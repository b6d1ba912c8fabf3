/*
 * Exposure control in milliseconds, ranging from 1 to 1000000 and starting at 50. Each set drops
 * the fraction and passes the whole number to the frame settings controller, which then recomputes
 * the line count and timing.
 */
using RenreVia;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.BriroBex
{
    internal class ExposureDoubleFeature : FeatureBase, IDoubleFeature
    {
        private double _value;
        private readonly FrameSettingsController _fsc;

        public ExposureDoubleFeature(FrameSettingsController fsc) : base(ControlNames.Exposure)
        {
            _fsc = fsc;
            Value = 50;
        }
        
        public double Minimum => 1;
        public double Maximum =>  1000000;

        public double Value
        {
            get => _value;
            set
            {
                 _value = (int)value;
                _fsc.ExposureMs = (int)value;
            }
        }
    }
}
