using System;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class DoubleFeature
    {
        /// <summary>
        /// The core constructor the public ones chain to: takes the range and current value from
        /// the device element. Without a predicate the feature is available while the element is.
        /// </summary>
        protected DoubleFeature(PropertyName name, VCDAbsoluteValueProperty valueElem, Func<bool> availabilityPredicate)
            : base(name, availabilityPredicate ?? (() => valueElem.Available))
        {
            _valueElem = valueElem;
            Minimum = valueElem.RangeMin;
            Maximum = valueElem.RangeMax;
            _value = valueElem.Value;
            IsWritable = !valueElem.ReadOnly;
        }
    }
}
