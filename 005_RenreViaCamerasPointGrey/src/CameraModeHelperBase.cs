/*
 * Shared helpers for both camera mode helpers. One maps an application colour space to a
 * FlyCapture2 pixel format for writing settings. The other turns the camera's supported-format bit
 * field into the list of colour spaces it offers. ReportError logs a library failure and then
 * always throws, so callers never continue past it.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using FlyCapture2Managed;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.PointGrey
{
    internal class CameraModeHelperBase
    {
        /// <summary>
        /// Logs the exception with the given text, then throws InvalidOperationException that
        /// carries the exception's own message and keeps the exception as its inner exception.
        /// </summary>
        protected void ReportError(string errorMessage, System.Exception p1)
        {
            Logger.Error(p1, errorMessage, null, true);
            throw new System.InvalidOperationException(p1.Message, p1);
        }

        /// <summary>
        /// Chooses by colour space id and then by bit depth. All four Bayer layouts map to the same
        /// raw format, so the layout itself is never sent. A depth that is not listed, such as Mono
        /// 10 or RGB 12, or any other id, falls through to ArgumentOutOfRangeException.
        /// </summary>
        protected PixelFormat GetPixelFormat(IColourSpace colourSpace)
        {
            switch (colourSpace.ColourSpaceId)
            {
                case ColourSpaceId.Mono:
                    switch (colourSpace.BitDepth)
                    {
                        case 8:
                            return PixelFormat.PixelFormatMono8;
                        case 12:
                            return PixelFormat.PixelFormatMono12;
                        case 16:
                            return PixelFormat.PixelFormatMono16;
                    }
                    break;

                case ColourSpaceId.RGB:
                    switch (colourSpace.BitDepth)
                    {
                        case 8:
                            return PixelFormat.PixelFormatRgb8;
                        case 16:
                            return PixelFormat.PixelFormatRgb16;
                    }
                    break;
                
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                case ColourSpaceId.Bayer_BGGR:
                    switch (colourSpace.BitDepth)
                    {
                        case 8:
                            return PixelFormat.PixelFormatRaw8;
                        case 12:
                            return PixelFormat.PixelFormatRaw12;
                        case 16:
                            return PixelFormat.PixelFormatRaw16;
                    }
                    break;
            }
            throw new System.ArgumentOutOfRangeException();
        }
        
        /// <summary>
        /// Lazily yields one colour space for each checked bit that is set, in the order raw, mono,
        /// RGB; vendorPixelFormats is only logged. Each entry carries the id and bit depth that
        /// GetPixelFormat maps back to the same pixel format, e.g. RGB48 at depth 16 returns Rgb16.
        /// </summary>
        protected IEnumerable<ColourSpace> GetPixelFormats(uint pixelFormatsBitField, uint vendorPixelFormats)
        {
            Logger.Info($"PixelFormatBits: {pixelFormatsBitField:X}, VendorPixelFormats: {vendorPixelFormats:X}");

            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatRaw8))
                yield return new ColourSpace(GetBayerPattern(), "RAW8", 1, 1, false, 8);
            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatRaw12))
                yield return new ColourSpace(GetBayerPattern(), "RAW12", 2, 1, false, 12);
            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatRaw16))
                yield return new ColourSpace(GetBayerPattern(), "RAW16", 2, 1, false, 16);

            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatMono8))
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8);
            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatMono12))
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO12", 2, 1, false, 12);
            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatMono16))
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16);

            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatRgb8))
                yield return new ColourSpace(ColourSpaceId.RGB, "RGB24", 1, 3, false, 8);
            if (IsPixelFormatMatch(pixelFormatsBitField, PixelFormat.PixelFormatRgb16))
                yield return new ColourSpace(ColourSpaceId.RGB, "RGB48", 2, 3, false, 16);
        }

        private ColourSpaceId GetBayerPattern()
        {
            // Always RGGB, and no camera query is made, so every raw entry gets this layout.
            return ColourSpaceId.Bayer_RGGB;
        }

        private bool IsPixelFormatMatch(uint pixelFormatBitField, PixelFormat checkFormat)
        {
            // Uses the enum's hash code as its numeric flag mask; any overlapping bit counts as
            // supported.
            return (pixelFormatBitField & checkFormat.GetHashCode()) != 0;
        }
    }
}
