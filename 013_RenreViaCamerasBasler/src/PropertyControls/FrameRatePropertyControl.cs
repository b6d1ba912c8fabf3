/*
 * Frame-rate control with a fixed 1 to 250 range. It shows the camera's target rate while
 * automatic mode is on and the main feature's value otherwise.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class FrameRatePropertyControl: DoublePropertyControl
    {
        private readonly FloatFeature _targetRate;

        public FrameRatePropertyControl(IDoubleFeature mainFeature,
                                        IBoolSwitch autoSwitch,
                                        FloatFeature targetRate,
                                        IPreviewControl previewControl)
            : base(mainFeature, autoSwitch, previewControl)
        {
            _targetRate = targetRate;
        }

        /// <summary>
        /// The range is fixed here rather than read from the feature.
        /// </summary>
        public override double Minimum => 1;
        public override double Maximum => 250;

        public override double Value 
        {
            get
            {
                var result = base.Value;
                // In auto mode the target rate is used only when it is implemented, available and
                // readable; otherwise the base value is shown.
                if (AutoAvailable && Automatic 
                    && _targetRate.IsImplemented
                    && _targetRate.IsAvailable
                    && _targetRate.IsReadable)
                {
                    result = _targetRate.Value;
                }
                return result;
            }
            set
            {
                // Writes always go to the main feature, never to the target rate.
                base.Value = value;
            }
        }

        public override bool StopPreviewWhenChanging => MainFeature != null 
                                                        && (!MainFeature.IsAvailable || !MainFeature.IsWritable);
    }
}
