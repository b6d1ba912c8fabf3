/*
 * Adapts a double-valued feature to an editable control. Typed text is divided by DisplayScaling,
 * and in logarithmic mode non-positive feature values are replaced by a floor. Scaling and floor
 * both start at 1.
 */
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class DoublePropertyControl : BaseValuePropertyControl<double, IDoubleFeature, double>, IDoublePropertyControl
    {
        public DoublePropertyControl(IDoubleFeature mainFeature,
            IBoolSwitch autoSwitch,
            Interfaces.IPreviewControl previewControl)
            : base(mainFeature.Name, mainFeature, autoSwitch, previewControl)
        {
            DisplayScaling = 1;
            LogiarthmicFloor = 1;
        }

        /// <summary>
        /// Returns null when the text does not parse. Otherwise it divides by DisplayScaling, so
        /// with a scaling of 1000 the text "2.5" gives 0.0025.
        /// </summary>
        public override double? TryParse(string text)
        {
            double? val = text.ParseDouble();
            double scale = DisplayScaling;
            // ReSharper disable once PossibleInvalidOperationException
            return val == null ? null : (double?) (val.Value / scale);
        }

        public bool Logarithmic { get; set; }
        public double DisplayScaling { get; set; }
        public double LogiarthmicFloor { get; set; }

        /// <summary>
        /// A logarithmic scale cannot place zero or negative values, so these become
        /// LogiarthmicFloor. For example, 0 gives 1 with the default floor, while 0.5 passes
        /// through unchanged.
        /// </summary>
        protected override double ConvertValue(double value)
        {
            if (Logarithmic && value <= 0)
            {
                return LogiarthmicFloor;
            }
            return value;
        }

        /// <summary>
        /// No inverse is needed: a floored value is never mapped back to the original non-positive
        /// number.
        /// </summary>
        protected override double ConvertValueBack(double value)
        {
            return value;
        }

        public override bool StopPreviewWhenChanging
        {
            get
            {
                return false;
            }
        }

        public override string ValueText
        {
            get
            {
                return Value.GetValueText();
            }
        }
    }
}
