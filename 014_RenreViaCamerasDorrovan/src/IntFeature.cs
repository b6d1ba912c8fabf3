/*
 * Exposes an integer camera setting backed by an imaging range property and keeps a cached copy of
 * its value. Reads return the cache, which Refresh reloads from the device element before the base
 * refresh runs. Writes go to the device first and touch the cache only when the value changes.
 * CheckCanWrite tests writability by writing the cached value back.
 */
using System;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class IntFeature : ConditionallyAvailableFeature, IIntFeature
    {
        private readonly VCDRangeProperty _valueElem;
        private long _value;

        /// <summary>
        /// Uses the first range-property interface found on the element; First throws if the
        /// element offers none.
        /// </summary>
        public IntFeature(PropertyName name, VCDPropertyElement element, Func<bool> availabilityPredicate = null) : this(name, element.OfType<VCDRangeProperty>().First(), availabilityPredicate)
        {
        }

        public IntFeature(VCDPropertyItem propertyItem, Func<bool> availabilityPredicate = null) : this(Utils.GetPropertyName(propertyItem), propertyItem.FindElement(VCDGUIDs.VCDElement_Value).OfType<VCDRangeProperty>().First(), availabilityPredicate)
        {
        }

        public virtual long Minimum { get; }

        public virtual long Maximum { get; }

        public virtual long Value
        {
            get { return _value; }
            set
            {
                // Writes the device before the cache, so if the device throws, the cached value
                // stays as it was.
                if (_value != value)
                {
                    _valueElem.Value = (int)value;
                    _value = value;
                }
            }
        }

        public bool CheckCanWrite()
        {
            try
            {
                // Rewrites the current value unchanged; any exception from the device counts as
                // not writable.
                _valueElem.Value = (int)Value;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void Refresh()
        {
            _value = _valueElem.Value;
            base.Refresh();
        }

        public long Step { get; }
    }
}
