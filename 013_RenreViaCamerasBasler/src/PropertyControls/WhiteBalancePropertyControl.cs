using System;
using System.Threading;
using JetBrains.Annotations;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    /// <summary>
    /// Integer control for one colour's balance ratio. The selector feature picks which colour the
    /// shared feature refers to.
    /// </summary>
    internal class WhiteBalancePropertyControl : IntPropertyControl
    {
        //Select Red, Green or Blue
        [NotNull] private readonly string _colour;

        [NotNull] private readonly EnumFeature _selectFeature;

        public WhiteBalancePropertyControl(PropertyName name, IIntFeature mainFeature,
            [NotNull] EnumFeature selectFeature, [NotNull] string colour) :
            base(mainFeature, null, null)
        {
            _selectFeature = selectFeature;
            _colour = colour;
            Name = name;
        }


        // Property control is not usable if the Select feature is not readable or if writing values is not possible
        public override bool ManualAvailable =>
            _selectFeature != null &&
            _selectFeature.IsImplemented &&
            _selectFeature.IsAvailable &&
            _selectFeature.IsReadable &&
            _selectFeature.IsWritable &&
            base.ManualAvailable;


        // Select the color to adjust before changing the value
        protected override void BeforeValueChange(object newValue)
        {
            // The selector must point at this colour before the write. Otherwise the value lands
            // on whichever colour was last selected.
            SetTargetColour();

            base.BeforeValueChange(newValue);
        }

        private void SetTargetColour()
        {
            _selectFeature.Value = _colour;
            // After the selector changes, waits up to 100 seconds for the main feature to become
            // available. The wait is skipped if the feature cannot be read and written.
            Thread.Sleep(1);

            if (MainFeature.IsImplemented && MainFeature.IsReadable && MainFeature.IsWritable)
                SpinWait.SpinUntil(() => MainFeature.IsAvailable, new TimeSpan(0, 0, 0, 100));
        }


        /// <summary>
        /// Preview must stop when the camera currently refuses writes to the feature, for example
        /// during acquisition.
        /// </summary>
        public override bool StopPreviewWhenChanging =>
            MainFeature != null && (!MainFeature.IsAvailable || !MainFeature.IsWritable);


        // Select the color to adjust before trying to read valuse
        protected override void BeforeReadValue()
        {
            // The selector is shared across colours, so it is reset on every read as well as every
            // write.
            SetTargetColour();
            base.BeforeReadValue();
        }
    }
}
