/*
 * An on/off control for planetary stabilisation. After any change it switches itself back off when
 * the licence lacks that feature.
 */
using System.Linq;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    internal class PlanetaryStabilizationControl : DiscreteValuePropertyControl
    {
        public PlanetaryStabilizationControl(IPreviewControl previewControl) : base(new SimpleOnOffFeature(ControlNames.PlanetaryStabilization), previewControl, false)
        {
        }

        protected override void AfterValueChange()
        {
            if(IsOn && !LicenseProxy.Instance.CanUseFeature(FeatureInfo.PlanetaryStabilization))
            {
                IsOn = false;
            }
            base.AfterValueChange();
        }

        public bool IsOn
        {
            // On means the value differs from the first available value. The setter picks entry 1
            // for on and entry 0 for off, so at least two values must be available.
            get => Value != AvailableValues.First();
            set
            {
                Value = AvailableValues.ToList()[value ? 1 : 0];
            }
        }
    }
}
