/*
 * A stub boolean feature that starts false and always reports itself as enabled. It is the
 * companion bool feature for the fake gain and gamma controls.
 */
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
#pragma warning disable 67

namespace RenreVia.Cameras.Fake
{
    public class FakeBoolFeature : FeatureBase, IBoolFeature
    {
        public FakeBoolFeature() : base(ControlNames.Dummy)
        {
            this.Value = false;
        }
        public bool Value { get; set; }
        public bool Enabled => true;
    }
}
