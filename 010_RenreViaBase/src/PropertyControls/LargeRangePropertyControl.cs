/*
 * Exposes an integer feature as a long-valued control with no narrowing, for ranges that do not
 * fit in int. Values pass through ConvertValue and ConvertValueBack unchanged.
 */
using RenreVia.Base.Features;
using RenreVia.Translation;

namespace RenreVia.Base.PropertyControls
{
    public class LargeRangePropertyControl : BaseValuePropertyControl<long, IIntFeature, long>, ILongPropertyControl
    {
        /// <summary>
        /// Unlike IntPropertyControl, Step is a settable local value with a default of 1 and is not
        /// read from the feature.
        /// </summary>
        public int Step { get; set; } = 1;

        public LargeRangePropertyControl(IIntFeature mainFeature, IBoolSwitch autoSwitch, Interfaces.IPreviewControl previewControl) : base(mainFeature.Name, mainFeature, autoSwitch, previewControl)
        {
        }

        /// <summary>
        /// The feature doubles as the auto switch if it implements IBoolSwitch; otherwise null is
        /// passed.
        /// </summary>
        public LargeRangePropertyControl(IIntFeature mainFeature, Interfaces.IPreviewControl previewControl) : base(mainFeature.Name, mainFeature, mainFeature as IBoolSwitch, previewControl)
        {
        }

        public override bool StopPreviewWhenChanging
        {
            get
            {
                return false;
            }
        }

        public override long? TryParse(string text)
        {
            return text.ParseLong();
        }
        protected override long ConvertValue(long value)
        {
            return value;
        }

        protected override long ConvertValueBack(long value)
        {
            return value;
        }
    }
}
