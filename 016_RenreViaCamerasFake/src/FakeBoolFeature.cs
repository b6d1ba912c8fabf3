/*
 * Boolean feature that starts false and always reports enabled; the fake camera base pairs it with
 * its gain and gamma controls.
 */
namespace RenreVia.Cameras.Fake
{
    public class FakeBoolFeature : FeatureBase, Base.PropertyControls.IBoolFeature, Base.PropertyControls.IBoolSwitch
    {
        public FakeBoolFeature():base(Base.ControlNames.Dummy)
        {
            Value = false;
        }
        
        public bool Value { get; set; }

        public bool Enabled
        {
            get { return true; }
        }
    }
}
