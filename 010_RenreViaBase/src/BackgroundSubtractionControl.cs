/*
 * Offers "Off", "Simple Offset" and "Blended Offset" as a discrete-value control. After any
 * change, it puts the choice back to the first option when the license check refuses background
 * subtraction. It maps the chosen value to a mode by its position in the list.
 */
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System.Linq;

namespace RenreVia.Base
{
    /// <summary>
    /// A combo control for controlling background subtraction
    /// </summary>
    internal class BackgroundSubtractionControl : DiscreteValuePropertyControl
    {
        public BackgroundSubtractionControl(IPreviewControl previewControl) : base(
            MakeMainFeature(),
            previewControl, false)
        {
        }

        private static IEnumFeature MakeMainFeature()
        {
            return new EnumFeature(ControlNames.BackgroundSubtraction,
                new[] { "Off", "Simple Offset", "Blended Offset" });
        }

        protected override void AfterValueChange()
        {
            if (Value != AvailableValues.First() && !LicenseProxy.Instance.CanUseFeature(FeatureInfo.BackgroundSubtraction))
            {
                Value = AvailableValues.First();
            }
            base.AfterValueChange();
        }


        public BackgroundSubtractionMode GetMode()
        {
            // The list index becomes the enum value: "Blended Offset" is index 2, so this returns
            // mode value 2.
            return (BackgroundSubtractionMode)AvailableValues.IndexOf(Value);
        }

    }
}
