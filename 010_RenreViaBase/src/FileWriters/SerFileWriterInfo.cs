/*
 * Describes the SER video writer to the rest of the program. It reports which colour formats it
 * accepts, its description, the "ser" extension and the writer type to create. It reads no
 * extensions, so it serves only for writing.
 */
using RenreVia.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Timers;

namespace RenreVia.Base.FileWriters
{
    internal class SerFileWriterInfo : IFileWriterInfo
    {
        public bool IsVideo => true;

        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            switch (colourSpaceId)
            {
                case ColourSpaceId.Mono:
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                case ColourSpaceId.Bayer_BGGR:
                case ColourSpaceId.Bayer_CYYM:
                case ColourSpaceId.Bayer_YMCY:
                case ColourSpaceId.Bayer_MYYC:
                    // Mono and Bayer data fit when each element is at most 2 bytes; e.g. 2-byte
                    // 16-bit data passes and 4-byte data does not.
                    return bytesPerPixelElement <= 2 ? ColourSpaceSupportLevel.Optimal : ColourSpaceSupportLevel.NotSupported;
                case ColourSpaceId.RGB:
                    // RGB also needs exactly three colour planes.
                    return colourPlanes == 3 && bytesPerPixelElement <= 2 ? ColourSpaceSupportLevel.Optimal : ColourSpaceSupportLevel.NotSupported;

                // Any other colour space is refused.
                default:
                    return ColourSpaceSupportLevel.NotSupported;
            }
        }

        public string Description => Resource.SerFileWriter_Description_SER_file;

        public string Extension => "ser";

        public Type GetWriterType() => typeof(SerFileWriter);
        public bool CanReadExtension(string extension)
        {
            return false;
        }

        public IEnumerable<string> GetReadableExtensions()
        {
            // Returns an empty sequence, consistent with CanReadExtension returning false.
            yield break;
        }
    }
}
