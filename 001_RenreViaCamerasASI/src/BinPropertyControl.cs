/*
 * Exposes the selected bin choice as a single symmetric factor for the IBinInformation consumers
 * that take it, such as the resolution and pan/tilt controls.
 */
using RenreVia.Base.PropertyControls;
using RenreVia.Interfaces;

namespace RenreVia.Cameras.ASI
{
    class BinPropertyControl : DiscreteValuePropertyControl, IBinInformation
    {
        public BinPropertyControl(IEnumFeature mainFeature, IPreviewControl previewControl) : base(mainFeature, previewControl, true)
        {
        }

        /// <summary>
        /// Changing the bin stops the preview first.
        /// </summary>
        public override bool StopPreviewWhenChanging { get { return true; } }

        public int Bin
        {
            get
            {
                // No selection yet defaults to bin 1; a non-numeric value makes int.Parse throw
                // FormatException.
                if (string.IsNullOrEmpty(Value))
                {
                    return 1;
                }
                else
                {
                    return int.Parse(Value);
                }
            }
        }

        /// <summary>
        /// Only symmetric binning is supported, so BinX and BinY both return Bin.
        /// </summary>
        public bool CanAsymmetricBin
        {
            get { return false; }
        }

        public int BinX
        {
            get { return Bin; }
        }

        public int BinY
        {
            get { return Bin; }
        }
    }
}
