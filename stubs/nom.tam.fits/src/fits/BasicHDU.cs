// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.fits.BasicHDU, one header-and-data unit of a FITS file.

using nom.tam.util;

namespace nom.tam.fits
{
    public abstract class BasicHDU
    {
        /// <summary>The keyword cards written after the structural ones.</summary>
        public Header Header { get; } = new Header();

        /// <summary>Writes the header and data, each padded to whole 2880-byte blocks.</summary>
        internal abstract void Write(BufferedDataStream stream, bool primary);
    }
}
