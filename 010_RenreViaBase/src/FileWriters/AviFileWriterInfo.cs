/*
 * Describes the AVI output format: a video format with extension avi, written by
 * AviDirectShowFileWriter, and it reads nothing. CanSupportFormat accepts mono, RGB and the four
 * Bayer layouts, only at one byte per element with at most 8 significant bits and with 1, 3 or 4
 * planes. An 8-bit single-plane Bayer frame is optimal, while a 12-bit mono or a 2-plane frame is
 * not supported.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    class AviFileWriterInfo : IFileWriterInfo
    {
        public IEnumerable<string> GetReadableExtensions()
        {
            yield break;
        }

        public bool IsVideo => true;

        public string Description => Resource.AviFileWriterInfo_Description_AVI_files____avi_;

        public string Extension => "avi";

        public Type GetWriterType()
        {
            return typeof(AviDirectShowFileWriter);
        }

        public bool CanReadExtension(string extension)
        {
            return false;
        }

        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            if (colourSpaceId is not (ColourSpaceId.Mono or ColourSpaceId.RGB or ColourSpaceId.Bayer_RGGB or
                ColourSpaceId.Bayer_GRBG or ColourSpaceId.Bayer_GBRG or ColourSpaceId.Bayer_BGGR))
                return ColourSpaceSupportLevel.NotSupported;
            if (bytesPerPixelElement > 1 || significantBitDepth > 8)
                return ColourSpaceSupportLevel.NotSupported;
            if (colourPlanes == 1 || 
                colourPlanes >= 3 && colourPlanes <= 4)
                return ColourSpaceSupportLevel.Optimal;
            return ColourSpaceSupportLevel.NotSupported;
        }
    }
}
