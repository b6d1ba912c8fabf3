/*
 * Presents a boolean camera switch as a two-valued enumeration, so it can be offered like any
 * string choice; the first available value stands for off and the second for on.
 */
using RenreVia.Base.Features;
using RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.PropertyControls;


using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class OnOffFeature : ConditionallyAvailableFeature, IEnumFeature
    {
        private readonly VCDSwitchProperty _switch;
        private readonly List<string> _availableValues;

        public OnOffFeature(PropertyName name, VCDPropertyElement element, Func<bool> availabilityPredicate = null) :
            this(name, element.OfType<VCDSwitchProperty>().First(), availabilityPredicate)
        {
        }

        public OnOffFeature(VCDPropertyItem propertyItem, Func<bool> availabilityPredicate = null) :
            this(Utils.GetPropertyName(propertyItem),
                propertyItem.FindElement(VCDGUIDs.VCDElement_Value).OfType<VCDSwitchProperty>().First(),
                availabilityPredicate)
        {
        }

        public bool BoolValue
        {
            // Reads and writes the device switch directly, with no cached copy.
            get => _switch.Switch;
            set => _switch.Switch = value;
        }

        public string Value
        {
            get => _availableValues[BoolValue ? 1 : 0];
            // Any string other than the second entry, including unknown text, turns the switch
            // off.
            set => BoolValue = (value == _availableValues[1]);
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }
    }
}
