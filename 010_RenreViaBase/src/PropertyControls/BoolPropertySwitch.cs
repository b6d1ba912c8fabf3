/*
 * Presents a boolean feature as a switch that can be inverted: XOR with _invert flips the value on
 * both read and write, so with invert set, a feature value of true reads as false, and writing
 * true stores false.
 */
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class BoolPropertySwitch : IBoolSwitch
    {
        private readonly IBoolFeature _feature;
        private readonly bool _invert;

        public BoolPropertySwitch(IBoolFeature feature, bool invert)
        {
            _invert = invert;
            _feature = feature;

        }
        public bool Value
        {
            get
            {
                return _feature.Value ^ _invert;
            }

            set
            {
                _feature.Value = value ^ _invert;
            }
        }

        public bool Enabled
        {
            get
            {
                // The switch is usable only when the feature exists and is available, implemented
                // and writable.
                return _feature != null && _feature.IsAvailable && _feature.IsImplemented && _feature.IsWritable;
            }
        }
    }
}
