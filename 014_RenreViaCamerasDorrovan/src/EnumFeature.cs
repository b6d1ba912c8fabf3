/*
 * Presents a string-mapped camera property as a choice among named values, reading and writing the
 * device's current string directly and keeping a list of available values that subclasses may
 * narrow.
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
    internal partial class EnumFeature : ConditionallyAvailableFeature, IEnumFeature
    {
        private readonly VCDMapStringsProperty _property;
        /// <summary>
        /// Protected so subclasses such as BinFeature can narrow it.
        /// </summary>
        protected List<string> _availableValues;

        public EnumFeature(PropertyName name, VCDPropertyElement element, Func<bool> availabilityPredicate = null) :
            this(name, element.OfType<VCDMapStringsProperty>().First(), availabilityPredicate)

        {
        }

        public EnumFeature(VCDPropertyItem propertyItem, Func<bool> availabilityPredicate = null) :
            this(Utils.GetPropertyName(propertyItem),
                propertyItem.FindElement(VCDGUIDs.VCDElement_Value).OfType<VCDMapStringsProperty>().First(),
                availabilityPredicate)
        {
        }

        public string Value
        {
            get
            {
                try
                {
                    return _property.String;
                }
                catch (Exception)
                {
                    // A failed read falls back to the first available value; this throws if the
                    // list is empty.
                    return _availableValues.First();
                }
            }
            set => _property.String = value;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }

        public bool CheckCanWrite()
        {
            try
            {
                // Probes writability by writing the current value back, possibly the fallback
                // value from the getter; any exception means not writable.
                _property.String = Value;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
