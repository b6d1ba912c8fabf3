/*
 * Shows an integer camera feature read-only as an int, with no auto switch and no auto or manual
 * control.
 */
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class IntReadOnlyPropertyControl : BaseValuePropertyControl<int, IIntFeature, long>, IIntReadOnlyPropertyControl
    {
        public IntReadOnlyPropertyControl(IIntFeature mainFeature, IPreviewControl previewControl) : base(mainFeature.Name, mainFeature, null, previewControl)
        {
        }

        public override bool StopPreviewWhenChanging => false;
        public override int? TryParse(string text)
        {
            return text.ParseInt();
        }

        protected override int ConvertValue(long value)
        {
            // Narrows the feature's long to int for display; writes widen it back.
            return (int)value;
        }

        protected override long ConvertValueBack(int value)
        {
            return value;
        }

        /// <summary>
        /// Neither auto nor manual is offered, so availability depends only on the feature.
        /// </summary>
        public override bool AutoAvailable => false;

        public override bool ManualAvailable => false;

        public override bool Available => MainFeature.IsAvailable;
    }
}
