/*
 * Reports what the FITS format supports to writer selection: the colour spaces and plane counts it
 * accepts, its name and extension, and the writer type to create. It offers no extensions for
 * reading.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// Describes the FITS writer: one file per frame, write only.
    /// </summary>
    internal class FitsFileWriterInfo : IFileWriterInfo
    {
        public bool IsVideo => false;

        /// <summary>
        /// Only the colour space and the plane count decide the result; bytesPerPixelElement and
        /// significantBitDepth are not checked. A 2-plane frame, or any colour space not listed,
        /// gets NotSupported.
        /// </summary>
        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            switch (colourSpaceId)
            {
                case ColourSpaceId.Mono:
                case ColourSpaceId.RGB:
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                case ColourSpaceId.Bayer_BGGR:
                    switch (colourPlanes)
                    {
                        case 1:
                        case 3:
                        case 4: return ColourSpaceSupportLevel.Optimal;
                        default: return ColourSpaceSupportLevel.NotSupported;
                    }
                default: return ColourSpaceSupportLevel.NotSupported;
            }
        }

        public string Description => Resource.FitsFileWriter_Description_Fits_files____fits_;

        public string Extension => "fits";

        public Type GetWriterType() => typeof(FitsFileWriter);

        /// <summary>
        /// Returns false for every extension, which matches the empty sequence from
        /// GetReadableExtensions.
        /// </summary>
        public bool CanReadExtension(string extension)
        {
            return false;
        }

        public IEnumerable<string> GetReadableExtensions()
        {
            yield break;
        }
    }
}
