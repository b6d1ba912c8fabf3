// Stands in for TIS.Imaging.VCDAbsoluteValueProperty: a setting in physical units (seconds, dB).
using System;

namespace TIS.Imaging
{
    public class VCDAbsoluteValueProperty : VCDInterface
    {
        private double _value;

        public VCDAbsoluteValueProperty(double min, double max, double value)
        {
            RangeMin = min;
            RangeMax = max;
            Default = value;
            _value = value;
        }

        public double RangeMin { get; }
        public double RangeMax { get; }
        public double Default { get; }

        public double Value
        {
            get => _value;
            set
            {
                CheckWritable();
                if (value < RangeMin || value > RangeMax)
                    throw new ArgumentOutOfRangeException(nameof(value));
                _value = value;
            }
        }
    }
}
