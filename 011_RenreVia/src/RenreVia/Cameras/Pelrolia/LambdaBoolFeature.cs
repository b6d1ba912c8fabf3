/*
 * Wraps a boolean setter and getter as an always-enabled switch. It reads the getter once and
 * calls the setter only when the cached value changes.
 */
using System;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    class LambdaBoolFeature : FeatureBase, IBoolFeature, IBoolSwitch
    {
        private readonly Action<bool> _setter;
        private bool _value;

        public LambdaBoolFeature(PropertyName name, Action<bool> setter, Func<bool> getter)
            : base(name)
        {
            _setter = setter;
            _value = getter();
        }

        public bool Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    // The setter runs before the cache updates, so if it throws, the old value is
                    // kept.
                    _setter(value);
                    _value = value;
                }
            }
        }

        public bool Enabled => true;
    }
}
