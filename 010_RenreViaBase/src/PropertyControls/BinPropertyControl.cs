/*
 * Exposes a binning choice with one factor for both axes, taken from the selected text. It raises
 * BinningChanged after each Changed event so listeners can recalculate sizes.
 */
using System;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class BinPropertyControl : DiscreteValuePropertyControl, IBinPropertyControl, IBinInformation
    {
        public BinPropertyControl(IEnumFeature mainFeature, IPreviewControl previewControl)
            : base(mainFeature, previewControl, true)
        {
            // This property edits binning
            this.Id = CommonPropertyIDs.Binning;

            // Trigger a re-calc of the resolution whenever the bin changes
            Changed += (s, a) => OnBinningChanged();
        }

        public override bool StopPreviewWhenChanging => true;

        public int Bin
        {
            get
            {
                // An unset value counts as no binning. Otherwise the text is lower-cased and the
                // part before the first 'x' is parsed, so "2X2" and "2" both give 2, and BinX and
                // BinY repeat it.
                if (string.IsNullOrEmpty(Value))
                    return 1;
                return int.Parse(Value.ToLower().Split('x')[0]);
            }
        }

        public event EventHandler<EventArgs> BinningChanged;

        public bool CanAsymmetricBin => false;

        public int BinX => Bin;

        public int BinY => Bin;

        protected virtual void OnBinningChanged()
        {
            BinningChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
