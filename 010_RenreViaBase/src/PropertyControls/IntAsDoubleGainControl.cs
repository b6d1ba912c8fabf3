/*
 * Marks an integer-backed double control as a gain and records its GainType.
 */
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class IntAsDoubleGainControl : IntAsDoublePropertyControl, IGainType
    {
        /// <summary>
        /// Takes an explicit auto switch; the overload below lets the base take it from the
        /// feature.
        /// </summary>
        public IntAsDoubleGainControl(IIntFeature mainFeature, IBoolSwitch autoSwitch, IPreviewControl previewControl, double scaleFactor, GainType gainType) : base(mainFeature, autoSwitch, previewControl, scaleFactor)
        {
            GainType = gainType;
        }

        public IntAsDoubleGainControl(IIntFeature mainFeature, IPreviewControl previewControl, double scaleFactor, GainType gainType) : base(mainFeature, previewControl, scaleFactor)
        {
            GainType = gainType;
        }

        public GainType GainType { get; }
    }
}
