/*
 * A double feature with plain settable properties. The constructor sets the range to 0 through
 * 1e+06 and Value to 0, and nothing checks Value against that range.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    public class MockFloatFeature : FeatureBase, IDoubleFeature
    {

        public MockFloatFeature(PropertyName name) : base(name)
        {
            Minimum = 0;
            Maximum = 1e+06;
            Value = 0;
        }

        public double Minimum
        {
            get;
            set;
        }

        public double Maximum
        {
            get;
            set;
        }

        public double Value
        {
            get;
            set;
        }
    }
}
