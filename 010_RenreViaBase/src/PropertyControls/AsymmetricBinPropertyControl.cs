/*
 * Exposes a camera binning choice whose horizontal and vertical factors can differ. It reports
 * them through IBinInformation and raises BinningChanged after each Changed event, so dependent
 * controls can recompute sizes.
 */
using System;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Features;

namespace RenreVia.Base.PropertyControls
{
    public class AsymmetricBinPropertyControl : DiscreteValuePropertyControl, IBinInformation
    {
        public AsymmetricBinPropertyControl(IEnumFeature mainFeature, IPreviewControl previewControl)
            : base(mainFeature, previewControl, true)
        {
            // This property edits binning
            this.Id = CommonPropertyIDs.Binning;

            // Trigger a re-calc of the resolution whenever the bin changes
            Changed += (s, a) => OnBinningChanged();
        }

        public override bool StopPreviewWhenChanging => true;

        public int Bin => throw new InvalidOperationException();

        public event EventHandler<EventArgs> BinningChanged;

        public bool CanAsymmetricBin => true;

        /// <summary>
        /// Value is read as a WIDTHxHEIGHT string, so "2x1" gives BinX 2 and BinY 1; if the value
        /// cannot be parsed, reading .Value on the empty result throws.
        /// </summary>
        public int BinX => FeatureBase.ParseResolution(Value).Value.Width;

        public int BinY => FeatureBase.ParseResolution(Value).Value.Height;

        protected virtual void OnBinningChanged()
        {
            BinningChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
