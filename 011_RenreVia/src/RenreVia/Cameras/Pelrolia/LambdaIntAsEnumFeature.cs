using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    /// <summary>
    /// A feature that is available if a supplied Func is true, and has a value that is one of a list of strings
    /// controlled by a supplied integer setter and getter
    /// </summary>
    internal class LambdaIntAsEnumFeature : ConditionallyAvailableFeature, IEnumFeature
    {
        private readonly Action<int> _setter;
        private readonly List<string> _values;
        private int _value;

        /// <summary>
        /// Values are listed by index; the camera value is used directly as an index into this
        /// list.
        /// </summary>
        public LambdaIntAsEnumFeature(PropertyName name, Action<int> setter, Func<int> getter, Func<bool> isAvailable, IEnumerable<string> values) : base(name, isAvailable)
        {
            _values = values.ToList();
            _setter = setter;
            _value = getter();
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        string IEnumFeature.Value
        {
            // Throws if the camera gives an index outside the list.
            get => _values[_value];
            set
            {
                // An unknown string gives -1, which is then sent to the setter.
                int index = _values.IndexOf(value);
                if (index != _value)
                {
                    _setter(index);
                    _value = index;
                }
            }
        }
    }
}
