/*
 * Binds a floating-point camera property to IDoubleFeature, keeping a cached copy of its value
 * that Refresh reloads from the device and that the setter compares against before writing.
 */
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using System;
using System.Linq;

using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class DoubleFeature : ConditionallyAvailableFeature, IDoubleFeature
    {
        private double _value;
        private readonly VCDAbsoluteValueProperty _valueElem;
        /// <summary>
        /// Takes the first absolute-value property of the element; First throws when there is none.
        /// </summary>
        public DoubleFeature(PropertyName name, VCDPropertyElement element,
            Func<bool> availabilityPredicate = null) :
            this(name, element.OfType<VCDAbsoluteValueProperty>().First(), availabilityPredicate)
        {
        }

        public DoubleFeature(VCDPropertyItem propertyItem, Func<bool> availabilityPredicate = null) :
            this(Utils.GetPropertyName(propertyItem),
                propertyItem.FindElement(VCDGUIDs.VCDElement_Value).OfType<VCDAbsoluteValueProperty>().First(), availabilityPredicate)
        {
        }

        public double Minimum { get; }
        public double Maximum { get; }

        public double Value
        {
            get => _value;
            set
            {
                // Writes only on change, judged against the cache: with 5.0 cached, setting 5.0
                // sends nothing even if the device has moved since the last Refresh.
                if (_value != value)
                {
                    _valueElem.Value = value;
                    _value = value;
                }
            }
        }

        public override void Refresh()
        {
            _value = _valueElem.Value;
            base.Refresh();
        }
    }
}
