/*
 * Shows an integer camera feature as a double: the raw value is divided by a scale factor for
 * display and multiplied back, with rounding, when written.
 */
using System;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class IntAsDoublePropertyControl : BaseValuePropertyControl<double, IIntFeature, long>, IDoublePropertyControl
    {
        private readonly double _factor;

        public IntAsDoublePropertyControl(IIntFeature mainFeature, IBoolSwitch autoSwitch, IPreviewControl previewControl, double scaleFactor) : base(mainFeature.Name, mainFeature, autoSwitch, previewControl)
        {
            DisplayScaling = 1;
            _factor = scaleFactor;
        }
        public IntAsDoublePropertyControl(IIntFeature mainFeature, IPreviewControl previewControl, double scaleFactor = 1) : base(mainFeature.Name, mainFeature, mainFeature as IBoolSwitch, previewControl)
        {
            DisplayScaling = 1;
            _factor = scaleFactor;
        }

        public bool Logarithmic { get; set; }

        public double DisplayScaling { get; set; }

        public override double? TryParse(string text)
        {
            // Unparsable text stays null, because division of a nullable double carries null
            // through; otherwise the parsed number is divided by DisplayScaling, which the
            // constructors set to 1.
            var x = text.ParseDouble();
            var d = DisplayScaling;
            return x / d;
        }

        protected override double ConvertValue(long value)
        {
            // A raw 250 with factor 10 shows as 25.0.
            return value/_factor;
        }

        protected override long ConvertValueBack(double value)
        {
            // Rounded back to the nearest integer: 25.04 with factor 10 gives 250.4 and is stored
            // as 250.
            return (long)Math.Round(value * _factor);
        }

        /// <summary>
        /// Stops the preview only when the feature exists but cannot be used or written; a null
        /// feature gives false.
        /// </summary>
        public override bool StopPreviewWhenChanging =>
            MainFeature != null && (!MainFeature.IsAvailable || !MainFeature.IsWritable);

        public override string ValueText => Value.GetValueText();
    }
}
