/*
 * Drives a 0–100 line-suppression level held in a DummyIntFeature. After each change, a non-zero
 * level is reset to 0 unless the banding-suppression licence allows it, and the threshold control
 * is enabled only while the level stays above 0.
 */
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    internal class LineSuppressionControl : IntPropertyControl
    {
        readonly DoublePropertyControl _lineSuppressionThreshold;
        
        public LineSuppressionControl(IPreviewControl previewControl, DoublePropertyControl lineSuppressionThreshold) : base(new DummyIntFeature(ControlNames.LineSuppression, 0, 100), previewControl)
        {
            _lineSuppressionThreshold = lineSuppressionThreshold;
        }

        protected override void AfterValueChange()
        {
            if (Value > 0 && !LicenseProxy.Instance.CanUseFeature(FeatureInfo.BandingSuppresson))
            {
                Value = 0;
            }

            _lineSuppressionThreshold.SetEnabled(Value > 0);
            base.AfterValueChange();
        }
    }
}
