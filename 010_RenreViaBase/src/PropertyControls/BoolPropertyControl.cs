/*
 * Presents a boolean feature as a control value that can be inverted. It is enabled only when the
 * feature exists, is available, is implemented and is writable.
 */
using RenreVia.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class BoolPropertyControl : IBoolControl
    {
        private readonly IBoolFeature _feature;
        private readonly bool _invert;

        public BoolPropertyControl(IBoolFeature feature, bool invert)
        {
            _invert = invert;
            _feature = feature;
        }

        public bool Value
        {
            get
            {
                // XOR with _invert flips the value both on read and on write. With invert true,
                // writing true stores false, and reading it back gives true again.
                return _feature.Value ^ _invert;
            }
            set
            {
                _feature.Value = (value ^ _invert);
            }
        }

        public bool Enabled
        {
            get
            {
                return _feature != null && _feature.IsAvailable && _feature.IsImplemented && _feature.IsWritable;
            }
        }
    }
}
