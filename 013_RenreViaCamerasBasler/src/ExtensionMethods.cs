/*
 * Translates a Pylon pixel format into what the rest of the camera code needs to describe a frame:
 * how many colour planes each pixel carries, how many bits each sample occupies in memory, how
 * many of those bits hold image data, and which colour arrangement the samples follow. The four
 * extension methods are independent lookups with no shared state, so they can be called in any
 * order. All four accept exactly the same 46 pixel types and throw ArgumentOutOfRangeException for
 * any other. A format added to one switch must therefore be added to all four, or some methods
 * will accept it and others will reject it.
 */
using System;
using PylonC.NET;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// Holds only static lookups, and because it is internal these extensions are visible only
    /// inside this camera assembly.
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Returns the number of values stored per pixel. Bayer formats count as one plane because
        /// each sensor site records a single colour sample, and the mosaic still has to be
        /// demosaiced to get three colours per pixel.
        /// </summary>
        public static int GetColourPlanes(this EPylonPixelType pixelType)
        {
            switch (pixelType)
            {
                // Every Bayer pattern at every depth and packing yields 1, so BayerRG12p gives 1
                // even though the image is colour.
                case EPylonPixelType.PixelType_BayerBG10:
                case EPylonPixelType.PixelType_BayerBG12:
                case EPylonPixelType.PixelType_BayerBG8:
                case EPylonPixelType.PixelType_BayerBG16:
                case EPylonPixelType.PixelType_BayerBG10p:
                case EPylonPixelType.PixelType_BayerBG12Packed:
                case EPylonPixelType.PixelType_BayerBG12p:
                case EPylonPixelType.PixelType_BayerGB10:
                case EPylonPixelType.PixelType_BayerGB12:
                case EPylonPixelType.PixelType_BayerGB8:
                case EPylonPixelType.PixelType_BayerGB16:
                case EPylonPixelType.PixelType_BayerGB10p:
                case EPylonPixelType.PixelType_BayerGB12Packed:
                case EPylonPixelType.PixelType_BayerGB12p:
                case EPylonPixelType.PixelType_BayerGR10:
                case EPylonPixelType.PixelType_BayerGR12:
                case EPylonPixelType.PixelType_BayerGR8:
                case EPylonPixelType.PixelType_BayerGR16:
                case EPylonPixelType.PixelType_BayerGR10p:
                case EPylonPixelType.PixelType_BayerGR12Packed:
                case EPylonPixelType.PixelType_BayerGR12p:
                case EPylonPixelType.PixelType_BayerRG10:
                case EPylonPixelType.PixelType_BayerRG12:
                case EPylonPixelType.PixelType_BayerRG8:
                case EPylonPixelType.PixelType_BayerRG16:
                case EPylonPixelType.PixelType_BayerRG10p:
                case EPylonPixelType.PixelType_BayerRG12Packed:
                case EPylonPixelType.PixelType_BayerRG12p:
                    return 1;
                // Interleaved three-channel formats give 3, whether the order is RGB or BGR and
                // whatever the bit depth.
                case EPylonPixelType.PixelType_RGB8packed:
                case EPylonPixelType.PixelType_BGR8packed:
                case EPylonPixelType.PixelType_RGB10packed:
                case EPylonPixelType.PixelType_BGR10packed:
                case EPylonPixelType.PixelType_RGB12packed:
                case EPylonPixelType.PixelType_BGR12packed:
                case EPylonPixelType.PixelType_RGB16packed:
                    return 3;
                // Formats with an alpha channel give 4, while GetColourSpaceId reports the same
                // formats as plain RGB.
                case EPylonPixelType.PixelType_RGBA8packed:
                case EPylonPixelType.PixelType_BGRA8packed:
                    return 4;
                // Monochrome formats give 1 regardless of depth or packing.
                case EPylonPixelType.PixelType_Mono8:
                case EPylonPixelType.PixelType_Mono8signed:
                case EPylonPixelType.PixelType_Mono10:
                case EPylonPixelType.PixelType_Mono12:
                case EPylonPixelType.PixelType_Mono16:
                case EPylonPixelType.PixelType_Mono10packed:
                case EPylonPixelType.PixelType_Mono12packed:
                case EPylonPixelType.PixelType_Mono10p:
                case EPylonPixelType.PixelType_Mono12p:
                    return 1;
                // Any pixel type not listed throws rather than guessing a plane count, so an
                // unsupported format fails at once.
                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
            }
        }

        /// <summary>
        /// Returns the bits each sample occupies in memory, so only two results are possible: 8 for
        /// 8-bit formats and 16 for anything wider. Packed and p formats are reported at their
        /// container size, not the size on the wire, so Mono12packed gives 16 here while
        /// GetEffectiveBitDepth gives 12.
        /// </summary>
        public static int GetBitDepth(this EPylonPixelType pixelType)
        {
            switch (pixelType)
            {
                case EPylonPixelType.PixelType_Mono8:
                case EPylonPixelType.PixelType_Mono8signed:
                    return 8;

                // Every mono format wider than 8 bits, packed or not, is rounded up to a 16-bit
                // container.
                case EPylonPixelType.PixelType_Mono10:
                case EPylonPixelType.PixelType_Mono10p:
                case EPylonPixelType.PixelType_Mono10packed:
                case EPylonPixelType.PixelType_Mono12:
                case EPylonPixelType.PixelType_Mono12p:
                case EPylonPixelType.PixelType_Mono12packed:
                case EPylonPixelType.PixelType_Mono16:
                    return 16;

                // These are bits per sample, not per pixel, so the four-channel formats also give
                // 8. Multiply by GetColourPlanes to get the pixel size: RGBA8packed is 8 × 4 = 32
                // bits.
                case EPylonPixelType.PixelType_RGB8packed:
                case EPylonPixelType.PixelType_BGR8packed:
                case EPylonPixelType.PixelType_BayerBG8:
                case EPylonPixelType.PixelType_BayerGB8:
                case EPylonPixelType.PixelType_BayerGR8:
                case EPylonPixelType.PixelType_BayerRG8:
                case EPylonPixelType.PixelType_RGBA8packed:
                case EPylonPixelType.PixelType_BGRA8packed:
                    return 8;

                // The 10, 12 and 16-bit Bayer and RGB formats share the 16-bit container, so a
                // caller cannot tell 10 from 16 here. GetEffectiveBitDepth gives the significant
                // width.
                case EPylonPixelType.PixelType_BayerBG10:
                case EPylonPixelType.PixelType_BayerBG10p:
                case EPylonPixelType.PixelType_BayerGB10:
                case EPylonPixelType.PixelType_BayerGB10p:
                case EPylonPixelType.PixelType_BayerGR10:
                case EPylonPixelType.PixelType_BayerGR10p:
                case EPylonPixelType.PixelType_BayerRG10:
                case EPylonPixelType.PixelType_BayerRG10p:
                case EPylonPixelType.PixelType_BayerBG12:
                case EPylonPixelType.PixelType_BayerBG12Packed:
                case EPylonPixelType.PixelType_BayerBG12p:
                case EPylonPixelType.PixelType_BayerGB12:
                case EPylonPixelType.PixelType_BayerGB12Packed:
                case EPylonPixelType.PixelType_BayerGB12p:
                case EPylonPixelType.PixelType_BayerGR12:
                case EPylonPixelType.PixelType_BayerGR12Packed:
                case EPylonPixelType.PixelType_BayerGR12p:
                case EPylonPixelType.PixelType_BayerRG12:
                case EPylonPixelType.PixelType_BayerRG12Packed:
                case EPylonPixelType.PixelType_BayerRG12p:
                case EPylonPixelType.PixelType_BayerBG16:
                case EPylonPixelType.PixelType_BayerGB16:
                case EPylonPixelType.PixelType_BayerGR16:
                case EPylonPixelType.PixelType_BayerRG16:
                case EPylonPixelType.PixelType_RGB10packed:
                case EPylonPixelType.PixelType_BGR10packed:
                case EPylonPixelType.PixelType_RGB12packed:
                case EPylonPixelType.PixelType_BGR12packed:
                case EPylonPixelType.PixelType_RGB16packed:
                    return 16;

                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
            }
        }

        /// <summary>
        /// Returns how many bits of each sample carry image data, which can be fewer than the
        /// container width from GetBitDepth. For example, BayerGB10 gives 10 against a container of
        /// 16, which leaves 6 bits of each sample unused.
        /// </summary>
        public static int GetEffectiveBitDepth(this EPylonPixelType pixelType)
        {
            switch (pixelType)
            {
                case EPylonPixelType.PixelType_Mono8:
                case EPylonPixelType.PixelType_Mono8signed:
                    return 8;
                // Every 10-bit layout (plain, p and packed) gives 10, because packing changes only
                // how the bits are stored.
                case EPylonPixelType.PixelType_Mono10:
                case EPylonPixelType.PixelType_Mono10p:
                case EPylonPixelType.PixelType_Mono10packed:
                case EPylonPixelType.PixelType_BayerBG10:
                case EPylonPixelType.PixelType_BayerBG10p:
                case EPylonPixelType.PixelType_BayerGB10:
                case EPylonPixelType.PixelType_BayerGB10p:
                case EPylonPixelType.PixelType_BayerGR10:
                case EPylonPixelType.PixelType_BayerGR10p:
                case EPylonPixelType.PixelType_BayerRG10:
                case EPylonPixelType.PixelType_BayerRG10p:
                case EPylonPixelType.PixelType_RGB10packed:
                case EPylonPixelType.PixelType_BGR10packed:
                    return 10;
                // Likewise, every 12-bit layout gives 12.
                case EPylonPixelType.PixelType_Mono12:
                case EPylonPixelType.PixelType_Mono12p:
                case EPylonPixelType.PixelType_Mono12packed:
                case EPylonPixelType.PixelType_BayerBG12:
                case EPylonPixelType.PixelType_BayerBG12Packed:
                case EPylonPixelType.PixelType_BayerBG12p:
                case EPylonPixelType.PixelType_BayerGB12:
                case EPylonPixelType.PixelType_BayerGB12Packed:
                case EPylonPixelType.PixelType_BayerGB12p:
                case EPylonPixelType.PixelType_BayerGR12:
                case EPylonPixelType.PixelType_BayerGR12Packed:
                case EPylonPixelType.PixelType_BayerGR12p:
                case EPylonPixelType.PixelType_BayerRG12:
                case EPylonPixelType.PixelType_BayerRG12Packed:
                case EPylonPixelType.PixelType_BayerRG12p:
                case EPylonPixelType.PixelType_RGB12packed:
                case EPylonPixelType.PixelType_BGR12packed:
                    return 12;
                // Here the container is full, so the effective depth and the storage depth agree
                // at 16.
                case EPylonPixelType.PixelType_Mono16:
                case EPylonPixelType.PixelType_BayerBG16:
                case EPylonPixelType.PixelType_BayerGB16:
                case EPylonPixelType.PixelType_BayerGR16:
                case EPylonPixelType.PixelType_BayerRG16:
                case EPylonPixelType.PixelType_RGB16packed:
                    return 16;
                // The 8-bit formats also match their storage depth.
                case EPylonPixelType.PixelType_RGB8packed:
                case EPylonPixelType.PixelType_BGR8packed:
                case EPylonPixelType.PixelType_BayerBG8:
                case EPylonPixelType.PixelType_BayerGB8:
                case EPylonPixelType.PixelType_BayerGR8:
                case EPylonPixelType.PixelType_BayerRG8:
                case EPylonPixelType.PixelType_RGBA8packed:
                case EPylonPixelType.PixelType_BGRA8packed:
                    return 8;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
            }
        }

        /// <summary>
        /// Returns the colour arrangement tag for the pixel type. Channel order and depth are
        /// dropped, so BGR8packed and RGB16packed both map to RGB, and each Bayer pattern maps to
        /// the same tag at every depth.
        /// </summary>
        public static ColourSpaceId GetColourSpaceId(this EPylonPixelType pixelType)
        {
            switch (pixelType)
            {
                case EPylonPixelType.PixelType_Mono8:
                case EPylonPixelType.PixelType_Mono8signed:
                case EPylonPixelType.PixelType_Mono10:
                case EPylonPixelType.PixelType_Mono12:
                case EPylonPixelType.PixelType_Mono16:
                case EPylonPixelType.PixelType_Mono10packed:
                case EPylonPixelType.PixelType_Mono12packed:
                case EPylonPixelType.PixelType_Mono10p:
                case EPylonPixelType.PixelType_Mono12p:
                    return ColourSpaceId.Mono;

                // The two letters in the Pylon name become the four-letter 2×2 cell tag: BG to
                // BGGR, GB to GBRG, GR to GRBG and RG to RGGB. Mixing these up would swap or
                // misplace colours after demosaicing.
                case EPylonPixelType.PixelType_BayerBG8:
                case EPylonPixelType.PixelType_BayerBG10:
                case EPylonPixelType.PixelType_BayerBG12:
                case EPylonPixelType.PixelType_BayerBG16:
                case EPylonPixelType.PixelType_BayerBG10p:
                case EPylonPixelType.PixelType_BayerBG12Packed:
                case EPylonPixelType.PixelType_BayerBG12p:
                    return ColourSpaceId.Bayer_BGGR;
                case EPylonPixelType.PixelType_BayerGB8:
                case EPylonPixelType.PixelType_BayerGB10:
                case EPylonPixelType.PixelType_BayerGB12:
                case EPylonPixelType.PixelType_BayerGB16:
                case EPylonPixelType.PixelType_BayerGB10p:
                case EPylonPixelType.PixelType_BayerGB12Packed:
                case EPylonPixelType.PixelType_BayerGB12p:
                    return ColourSpaceId.Bayer_GBRG;
                case EPylonPixelType.PixelType_BayerGR8:
                case EPylonPixelType.PixelType_BayerGR10:
                case EPylonPixelType.PixelType_BayerGR12:
                case EPylonPixelType.PixelType_BayerGR16:
                case EPylonPixelType.PixelType_BayerGR10p:
                case EPylonPixelType.PixelType_BayerGR12Packed:
                case EPylonPixelType.PixelType_BayerGR12p:
                    return ColourSpaceId.Bayer_GRBG;
                case EPylonPixelType.PixelType_BayerRG8:
                case EPylonPixelType.PixelType_BayerRG10:
                case EPylonPixelType.PixelType_BayerRG12:
                case EPylonPixelType.PixelType_BayerRG16:
                case EPylonPixelType.PixelType_BayerRG10p:
                case EPylonPixelType.PixelType_BayerRG12Packed:
                case EPylonPixelType.PixelType_BayerRG12p:
                    return ColourSpaceId.Bayer_RGGB;

                // The alpha formats are reported as RGB as well, so only GetColourPlanes shows the
                // fourth plane.
                case EPylonPixelType.PixelType_RGBA8packed:
                case EPylonPixelType.PixelType_BGRA8packed:
                case EPylonPixelType.PixelType_RGB8packed:
                case EPylonPixelType.PixelType_BGR8packed:
                case EPylonPixelType.PixelType_RGB10packed:
                case EPylonPixelType.PixelType_BGR10packed:
                case EPylonPixelType.PixelType_RGB12packed:
                case EPylonPixelType.PixelType_BGR12packed:
                case EPylonPixelType.PixelType_RGB16packed:
                    return ColourSpaceId.RGB;

                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
            }
        }
    }
}
