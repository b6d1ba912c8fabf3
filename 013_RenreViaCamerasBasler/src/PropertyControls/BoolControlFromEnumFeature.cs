/*
 * Presents an enum camera feature as an on/off switch: writing true or false sets "Continuous" or
 * "Off", and reading compares the feature's value with "Continuous".
 */
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Interfaces;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class BoolControlFromEnumFeature : IBoolControl
    {
        private readonly IEnumFeature _feature;

        public BoolControlFromEnumFeature(EnumFeature feature)
        {
            _feature = feature;
        }
        
        public bool Value
        {
            // Any value other than "Continuous", including "Off" or any other mode, reads as
            // false.
            get { return _feature.Value == "Continuous"; }
            set { _feature.Value = value ? "Continuous" : "Off"; }
        }

        public bool Enabled
        {
            get
            {
                // The null check runs first, so a control built without a feature reports disabled
                // instead of throwing.
                return _feature != null && _feature.IsAvailable && _feature.IsImplemented && _feature.IsWritable;
            }
        }
    }
}
