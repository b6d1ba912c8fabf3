using System;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Binning factors that size-dependent controls read from the bin setting.
    /// </summary>
    public interface IBinInformation
    {
        bool CanAsymmetricBin { get; }
        int BinX { get; }
        int BinY { get; }
        int Bin { get; }

        /// <summary>
        /// Raised after the binning changes, so sizes derived from it can be recalculated.
        /// </summary>
        event EventHandler<EventArgs> BinningChanged;
    }
}
