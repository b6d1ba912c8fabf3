/*
 * Lets a camera report and set binning, with the factors packed in a Point.
 */
using System.Drawing;
namespace RenreVia.Base.Features
{
    public interface ICameraWithBinning
    {
        Point GetMaxBin();
        Point GetBin();
        bool CanAsymmetricBin();
        void Bin(Point value);
    }
}
