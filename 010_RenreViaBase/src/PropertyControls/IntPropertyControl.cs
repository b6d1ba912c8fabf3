/*
 * Wraps integer features whose values are long into int-typed controls. ConvertValue narrows the
 * feature's long to int, and ConvertValueBack hands values back through EnsureValid. The gain
 * subclasses add only a fixed GainType tag to the int and double controls.
 */
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class IntPropertyControl : BaseValuePropertyControl<int, IIntFeature, long>, IIntPropertyControl
    {
        public IntPropertyControl(IIntFeature mainFeature, IBoolSwitch autoSwitch, Interfaces.IPreviewControl previewControl) : base(mainFeature.Name, mainFeature, autoSwitch, previewControl)
        {
        }

        /// <summary>
        /// Without an explicit switch, the feature itself serves as the auto switch when it
        /// implements IBoolSwitch; otherwise the `as` cast passes null.
        /// </summary>
        public IntPropertyControl(IIntFeature mainFeature, Interfaces.IPreviewControl previewControl) : base(mainFeature.Name, mainFeature, mainFeature as IBoolSwitch, previewControl)
        {
        }

        public override int? TryParse(string text)
        {
            return text.ParseInt();
        }

        /// <summary>
        /// Read from the feature on every access and narrowed the same way as values.
        /// </summary>
        public int Step
        {
            get
            {
                return ConvertValue(MainFeature.Step);
            }
        }
        /// <summary>
        /// An unchecked int cast keeps only the low 32 bits, so a long outside the int range wraps
        /// around.
        /// </summary>
        protected override int ConvertValue(long value)
        {
            return (int)value;
        }

        protected override long ConvertValueBack(int value)
        {
            return EnsureValid(value, MainFeature);
        }

        public override bool StopPreviewWhenChanging
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Behaves exactly like IntPropertyControl and carries a GainType fixed at construction.
    /// </summary>
    public class IntGainControl : IntPropertyControl, IGainType
    {
        public IntGainControl(IIntFeature mainFeature, IBoolSwitch autoSwitch, Interfaces.IPreviewControl previewControl, GainType gainType) : base(mainFeature, autoSwitch, previewControl)
        {
            GainType = gainType;
        }

        public IntGainControl(IIntFeature mainFeature, Interfaces.IPreviewControl previewControl, GainType gainType) : base(mainFeature, previewControl)
        {
            GainType = gainType;
        }

        public GainType GainType { get; }
    }

    public class DoubleGainControl : DoublePropertyControl, IGainType
    {
        public GainType GainType { get; }

        public DoubleGainControl(IDoubleFeature mainFeature, IBoolSwitch autoSwitch, Interfaces.IPreviewControl previewControl,
                               GainType gainType)
            : base(mainFeature, autoSwitch, previewControl)
        {
            GainType = gainType;
        }
    }
}
