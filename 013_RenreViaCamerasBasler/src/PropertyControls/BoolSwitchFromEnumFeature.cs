/*
 * Presents an enum feature as an on/off switch: it reads true only for "Continuous", and it writes
 * "Continuous" or "Off". It is enabled only when the feature exists and is available, implemented
 * and writable.
 */
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class BoolSwitchFromEnumFeature: IBoolSwitch
    {
        private readonly IEnumFeature _feature;

        public BoolSwitchFromEnumFeature(EnumFeature feature)
        {
            _feature = feature;
        }

        public bool Value
        {
            get => _feature.Value == "Continuous";
            set => _feature.Value = value ? "Continuous" : "Off";
        }

        public bool Enabled => _feature != null && _feature.IsAvailable && _feature.IsImplemented && _feature.IsWritable;
    }
}
