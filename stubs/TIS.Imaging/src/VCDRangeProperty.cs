// Stands in for TIS.Imaging.VCDRangeProperty: an integer setting with a range and step.
using System;

namespace TIS.Imaging
{
    public class VCDRangeProperty : VCDInterface
    {
        private int _value;

        public VCDRangeProperty(int min, int max, int value, int delta = 1)
        {
            RangeMin = min;
            RangeMax = max;
            Delta = delta;
            Default = value;
            _value = value;
        }

        public int RangeMin { get; }
        public int RangeMax { get; }
        public int Delta { get; }
        public int Default { get; }

        public int Value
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
