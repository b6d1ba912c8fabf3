/*
 * Holds a named string value in memory; Minimum and Maximum have no setter and stay null.
 */
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class StringFeature : FeatureBase, IStringFeature
    {
        public StringFeature(PropertyName name)
            : base(name)
        { }

        public string Minimum { get; }

        public string Maximum { get; }

        public string Value { get; set; }
    }
}
