// Stands in for AviFile (the AviFile library over Windows' Video for Windows), not served on NuGet: the Avi constants and
// compression options the callers use, with FOURCC packing done here.

using System;

namespace AviFile
{
    public static class Avi
    {
        private const int MMIO_TOUPPER = 0x0010;

        /// <summary>The stream type of video streams, FOURCC "vids".</summary>
        public static readonly int streamtypeVIDEO = mmioFOURCC('v', 'i', 'd', 's');

        /// <summary>
        /// The compression the caller asks for. The stand-in writes uncompressed DIB frames, so
        /// these are kept but not applied.
        /// </summary>
        public struct AVICOMPRESSOPTIONS
        {
            public uint fccType;
            public uint fccHandler;
            public IntPtr lpFormat;
            public IntPtr lpParms;
            public uint cbParms;
        }

        /// <summary>Packs up to four characters, space-padded, into a little-endian FOURCC.</summary>
        public static int mmioStringToFOURCC(string sz, int uFlags)
        {
            var text = (sz ?? string.Empty).PadRight(4).Substring(0, 4);
            if ((uFlags & MMIO_TOUPPER) != 0)
                text = text.ToUpperInvariant();
            return mmioFOURCC(text[0], text[1], text[2], text[3]);
        }

        internal static int mmioFOURCC(char c0, char c1, char c2, char c3)
        {
            return (byte)c0 | ((byte)c1 << 8) | ((byte)c2 << 16) | ((byte)c3 << 24);
        }
    }
}
