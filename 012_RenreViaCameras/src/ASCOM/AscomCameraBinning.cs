/*
 * Adapts an ASCOM ICameraV2 to ICameraWithBinning by reading and writing the driver's bin
 * properties directly, with nothing cached, so each call reaches the driver.
 */
using System.Drawing;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// Gives BinningFeature an ASCOM camera's binning: BinX/BinY, MaxBinX/MaxBinY and
    /// CanAsymmetricBin (a driver that cannot answer that bins symmetrically).
    /// </summary>
    internal class AscomCameraBinning : ICameraWithBinning
    {
        private readonly global::ASCOM.DeviceInterface.ICameraV2 _camera;

        public AscomCameraBinning(global::ASCOM.DeviceInterface.ICameraV2 camera)
        {
            _camera = camera;
        }

        /// <summary>
        /// The driver's short bin values become the int coordinates of a Point, with BinX as X and
        /// BinY as Y.
        /// </summary>
        public Point GetMaxBin() => new Point(_camera.MaxBinX, _camera.MaxBinY);

        public Point GetBin() => new Point(_camera.BinX, _camera.BinY);

        public bool CanAsymmetricBin()
        {
            try
            {
                return _camera.CanAsymmetricBin;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public void Bin(Point value)
        {
            // Each axis is cast to short, so a value outside the short range wraps before it
            // reaches the driver; X is written before Y.
            _camera.BinX = (short)value.X;
            _camera.BinY = (short)value.Y;
        }
    }
}
