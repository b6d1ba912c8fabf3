/*
 * Integer feature with fixed bounds and a step of 1. Value starts at the maximum, so callers set
 * it explicitly, as gain does with 100.
 */
namespace RenreVia.Cameras.Fake
{
    public class FakeIntFeature : FeatureBase, Base.PropertyControls.IIntFeature
    {
        public FakeIntFeature(int min, int max) : base(Base.ControlNames.Dummy)
        {
            Minimum = min;
            Maximum = max;
            Value = max;
            Step = 1;
        }
        
        public long Minimum { get; }
        public long Maximum { get; }
        public long Value { get; set; }
        public long Step { get; }
    }
}
