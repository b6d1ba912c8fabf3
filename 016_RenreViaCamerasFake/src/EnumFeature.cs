using System.Collections.Generic;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// Base implementation of IEnumFeature
    /// </summary>
    /// <inheritdoc />
    public class EnumFeature : FeatureBase,IEnumFeature
    {
        /// <summary>
        /// Stored by reference, not copied, so later changes to the caller's list show in
        /// GetAvailableValues.
        /// </summary>
        private readonly List<string> _availableValues;

        /// <summary>
        /// Create a new EnumFeature
        /// </summary>
        /// <param name="name">Name of the feature</param>
        /// <param name="values">Array of possible values</param>
        public EnumFeature(PropertyName name, List<string> values):
            base(name)
        {
            // Value starts null and is never checked against this list.
            _availableValues = values;
        }

        /// <inheritdoc />
        public string Value { get; set; }

        /// <inheritdoc />
        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }

        /// <inheritdoc />
        public override void ApplyValue()
        {
        }
    }
}
