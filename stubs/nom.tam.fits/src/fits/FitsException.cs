// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.fits.FitsException, raised for data FITS cannot hold.

using System;

namespace nom.tam.fits
{
    public class FitsException : Exception
    {
        public FitsException(string message) : base(message)
        {
        }
    }
}
