/*
 * Shows an integer feature as a two-entry "Off"/"On" enumeration. "Off" writes 0 and "On" writes
 * 1. Refresh reads the integer back and uses it as an index into the list.
 */
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class OnOffBackedByIntFeature : EnumFeature
    {
        private readonly IIntFeature _impl;
        public OnOffBackedByIntFeature(IIntFeature impl) : base(impl.Name, new List<string>() { "Off", "On" })
        {
            _impl = impl;
            ApplyValue();
        }

        public bool BoolValue => Value == GetAvailableValues().Last();
        public override void ApplyValue()
        {
            // _impl is null until the constructor body assigns it, so this check covers any call
            // that happens earlier.
            if(_impl != null)
            {
                _impl.Value = Value == GetAvailableValues().First() ? 0 : 1;
            }
        }

        public override void Refresh()
        {
            _impl.Refresh();
            // A value of 0 selects "Off" and 1 selects "On".
            Value = GetAvailableValues().ToList()[(int)_impl.Value];
        }

        protected override void ValueChanged()
        {
            base.ValueChanged();
            ApplyValue();
        }
    }
}
