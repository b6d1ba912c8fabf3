using System;
using System.Collections.Generic;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class OnOffFeature
    {
        /// <summary>
        /// The core constructor the public ones chain to: the values are "Off" and "On", in that
        /// order, as Value indexes them by the switch. Without a predicate the feature is available
        /// while the switch is.
        /// </summary>
        protected OnOffFeature(PropertyName name, VCDSwitchProperty switchProperty, Func<bool> availabilityPredicate)
            : base(name, availabilityPredicate ?? (() => switchProperty.Available))
        {
            _switch = switchProperty;
            _availableValues = new List<string> {"Off", "On"};
            IsWritable = !switchProperty.ReadOnly;
        }
    }
}
