/*
 * Holds a fixed Minimum and Maximum and a settable Value in auto-properties, with a Step of 1
 * unless changed. Nothing here checks Value against the range.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class DummyIntFeature : FeatureBase, IIntFeature
    {
        public long Step { get; set; } = 1;

        public DummyIntFeature(PropertyName name, long minimum, long maximum): base(name)
        {
            Maximum = maximum;
            Minimum = minimum;
        }

        public long Minimum { get; }
        public long Maximum { get; }
        public long Value { get; set; }
    }
}
