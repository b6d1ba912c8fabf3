/*
 * Shows a double camera feature read-only: values pass through unchanged, no auto switch is given,
 * and neither auto nor manual control is offered.
 */
using System;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class DoubleReadOnlyPropertyControl : BaseValuePropertyControl<double, IDoubleFeature, double>, IDoubleReadOnlyPropertyControl
    {
        public DoubleReadOnlyPropertyControl(IDoubleFeature mainFeature, IPreviewControl previewControl) : base(mainFeature.Name, mainFeature, null, previewControl)
        {
        }

        public override double? TryParse(string text)
        {
            throw new NotImplementedException();
        }

        public override bool StopPreviewWhenChanging => false;

        protected override double ConvertValue(double value)
        {
            return value;
        }

        protected override double ConvertValueBack(double value)
        {
            return value;
        }

        /// <summary>
        /// With AutoAvailable and ManualAvailable both false, availability follows only the feature
        /// itself.
        /// </summary>
        public override bool AutoAvailable => false;

        public override bool ManualAvailable => false;

        public override bool Available => MainFeature.IsAvailable;

        public override string ValueText => Value.GetValueText();
    }
}
