/*
 * Stores a fixed list of string choices and a current selection for an enum-style feature. The
 * list passed in is kept by reference and handed back unchanged.
 */
using System.Collections.Generic;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    public class EnumFeature : FeatureBase, IEnumFeature
    {
        private readonly List<string> _availableValues;

        public EnumFeature(PropertyName name, List<string> values) : base(name)
        {
            this._availableValues = values;
        }
        public string Value { get; set; }

        public IEnumerable<string> GetAvailableValues()
        {
            return this._availableValues;
        }
    }
}
