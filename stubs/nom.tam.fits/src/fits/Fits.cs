// Stands in for CSharpFITS (nom.tam.fits), not served on NuGet: nom.tam.fits.Fits, a FITS file as a list of HDUs; the first
// is written as the primary HDU, later ones as IMAGE extensions.

using System;
using System.Collections.Generic;
using nom.tam.util;

namespace nom.tam.fits
{
    public class Fits
    {
        private readonly List<BasicHDU> _hdus = new List<BasicHDU>();

        public void AddHDU(BasicHDU hdu)
        {
            _hdus.Add(hdu ?? throw new ArgumentNullException(nameof(hdu)));
        }

        public void Write(BufferedDataStream stream)
        {
            if (_hdus.Count == 0)
                throw new FitsException("A FITS file needs at least one HDU");
            for (int i = 0; i < _hdus.Count; i++)
                _hdus[i].Write(stream, i == 0);
            stream.Flush();
        }
    }
}
