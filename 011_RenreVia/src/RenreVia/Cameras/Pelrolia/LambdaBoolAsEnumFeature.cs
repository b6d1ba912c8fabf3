/*
 * Shows a boolean as a two-entry choice, with the off text first and the on text second, caching
 * the flag.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    /// <summary>
    /// A feature that is available if a supplied Func is true, and can be turned on or off with an action.
    /// </summary>
    internal class LambdaBoolAsEnumFeature : ConditionallyAvailableFeature, IEnumFeature
    {
        private readonly Action<bool> _setter;
        private readonly List<string> _values;
        private bool _value;

        public LambdaBoolAsEnumFeature(PropertyName name, Action<bool> setter, Func<bool> getter, Func<bool> isAvailable, string offDesc = "Off", string onDesc = "On") : base(name, isAvailable) 
        {
            _values = new List<string>
            {
                offDesc,
                onDesc
            };
            _setter = setter;
            // The getter is called only here, so later changes made outside this feature are not
            // picked up.
            _value = getter();
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        /// <summary>
        /// This is an explicit interface member, so Value is reachable only through an IEnumFeature
        /// reference.
        /// </summary>
        string IEnumFeature.Value
        {
            get => _values[_value ? 1 : 0];
            set
            {
                // Any text other than the second entry counts as off, including unknown text. The
                // setter runs only when the flag actually changes.
                var bValue = _values.IndexOf(value) == 1;
                if (bValue != _value)
                {
                    _value = bValue;
                    _setter(bValue);
                }
            }
        }

    }
}
