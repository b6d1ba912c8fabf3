/*
 * Describes the TIFF output format: samples of up to 2 bytes and 16 significant bits in 1, 3 or 4
 * planes are reported Optimal, and tif or tiff files are readable.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    class TiffFileWriterInfo : IFileWriterInfo
    {
        public bool IsVideo => false;

        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            // No colour-space check is made, so any colour space that passes the size and plane
            // checks, raw included, is accepted.
            if (bytesPerPixelElement > 2) return ColourSpaceSupportLevel.NotSupported;
            if (significantBitDepth > 16) return ColourSpaceSupportLevel.NotSupported;
            if (colourPlanes != 3 && colourPlanes != 1 && colourPlanes != 4) return ColourSpaceSupportLevel.NotSupported;
            return ColourSpaceSupportLevel.Optimal;
        }

        public string Description => "TIFF files (*.tif)";
        public string Extension => "tif";

        public Type GetWriterType() => typeof (TiffFileWriter);

        public bool CanReadExtension(string extension)
        {
            var ext = extension.Trim('.').ToLower();
            if (ext == "tif" || ext == "tiff")
                return true;
            return false;
        }

        public IEnumerable<string> GetReadableExtensions()
        {
            yield return "tif";
            yield return "tiff";
        }
    }
}
