/*
 * Integer feature with fixed bounds and step 1 whose value starts at the maximum, e.g. (0, 50)
 * starts at 50, so callers set Value in an initializer.
 */
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    public class FakeIntFeature : FeatureBase, IIntFeature
    {
        public FakeIntFeature(int min, int max) : base(ControlNames.Dummy)
        {
            this.Minimum = min;
            this.Maximum = max;
            this.Value = max;
            this.Step = 1;
        }
        public long Minimum { get; }
        public long Maximum { get; }
        public long Value { get; set; }
        public long Step { get; }
    }
}
