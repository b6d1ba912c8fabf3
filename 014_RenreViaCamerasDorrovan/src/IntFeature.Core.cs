using System;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class IntFeature
    {
        /// <summary>
        /// The core constructor the public ones chain to: takes the range, step and current value
        /// from the device element. Without a predicate the feature is available while the element
        /// is; a read-only element gives a feature that is not writable.
        /// </summary>
        protected IntFeature(PropertyName name, VCDRangeProperty valueElem, Func<bool> availabilityPredicate)
            : base(name, availabilityPredicate ?? (() => valueElem.Available))
        {
            _valueElem = valueElem;
            Minimum = valueElem.RangeMin;
            Maximum = valueElem.RangeMax;
            Step = Math.Max(1, valueElem.Delta);
            _value = valueElem.Value;
            IsWritable = !valueElem.ReadOnly;
        }
    }
}
