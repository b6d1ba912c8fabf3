using System;
using System.Linq;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal partial class EnumFeature
    {
        /// <summary>
        /// The core constructor the public ones chain to: the values are the element's strings.
        /// Without a predicate the feature is available while the element is.
        /// </summary>
        protected EnumFeature(PropertyName name, VCDMapStringsProperty property, Func<bool> availabilityPredicate)
            : base(name, availabilityPredicate ?? (() => property.Available))
        {
            _property = property;
            _availableValues = property.Strings.ToList();
            IsWritable = !property.ReadOnly;
        }
    }
}
