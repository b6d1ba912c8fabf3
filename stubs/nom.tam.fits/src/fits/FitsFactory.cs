// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.fits.FitsFactory, which makes an HDU for given data.

namespace nom.tam.fits
{
    public static class FitsFactory
    {
        /// <summary>An image HDU for nested arrays of byte, short, ushort, int, uint, long, float or double.</summary>
        public static BasicHDU HDUFactory(object data)
        {
            return new ImageHDU(data);
        }
    }
}
