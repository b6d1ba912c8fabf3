using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.ASI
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
    }
}
