/*
 * Exposes the camera's pixel-format enum both as the colour-space control and as the current
 * colour space itself. Each format string goes through three static tables: bit depth,
 * colour-space id (mono or one of four Bayer orders) and packing. Formats with no known bit depth
 * are left out of the offered choices. Byte sizes follow from depth: one byte up to 8 bits, two
 * above. GetCurrentColourSpace returns this object, so its properties follow the live feature
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class ColourSpaceControlPropertyControl: DiscreteValuePropertyControl, IColourSpaceControl
    {
        public ColourSpaceControlPropertyControl(EnumFeature mainFeature, IPreviewControl previewControl)
            : base(mainFeature, previewControl, true)
        {
            Id = CommonPropertyIDs.ColourSpace;
        }

        /// <summary>
        /// Hides formats that GetBitsPerPixel maps to -1, so a format such as RGB8Packed never
        /// reaches the user; each such entry also logs a debug line on every read.
        /// </summary>
        public override IEnumerable<string> AvailableValues => base.AvailableValues.Where(s => GetBitsPerPixel(s) > 0).ToList();

        public int BitsPerPixel => GetBitsPerPixel(Value);

        /// <summary>
        /// BitDepth and BitsPerPixel give the same number, so a 12-bit format stored in 2 bytes
        /// reports 12, not 16.
        /// </summary>
        public int BitDepth => GetBitsPerPixel(Value);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool Debayer => false;

        public int EffectiveBitDepth => BitDepth;

        public IColourSpace GetCurrentColourSpace()
        {
            return this;
        }

        private static int GetBitsPerPixel(string colourEnumValue)
        {
            // Packed and unpacked 12-bit forms both give 12 here; GetIsPacked reports the packing
            // difference separately.
            switch (colourEnumValue)
            {
                case "Mono8":
                case "BayerGR8":
                case "BayerRG8":
                case "BayerGB8":
                case "BayerBG8":
                    return 8;
                case "Mono10":
                case "BayerGR10":
                case "BayerRG10":
                case "BayerGB10":
                case "BayerBG10":
                    return 10;
                case "Mono12":
                case "Mono12Packed":
                case "BayerGR12Packed":
                case "BayerRG12Packed":
                case "BayerGB12Packed":
                case "BayerBG12Packed":
                case "BayerGR12":
                case "BayerRG12":
                case "BayerGB12":
                case "BayerBG12":
                    return 12;
                case "Mono16":
                case "BayerGR16":
                case "BayerRG16":
                case "BayerGB16":
                case "BayerBG16":
                    return 16;
            }
            Logger.Debug("Discarding basler colour space : " + colourEnumValue + " because we don't know how to handle it :(");
            // Because -1 <= 8, the byte-size checks treat an unknown format as 1 byte.
            return -1;
        }

        /// <summary>
        /// Bytes per pixel matches the BytesPerPixel property: 1 up to 8 bits, otherwise 2.
        /// </summary>
        public IColourSpace GetColourSpaceFor(string value)
        {
            // Works for any listed format, not only the current one: "BayerRG12Packed" gives
            // Bayer_RGGB, 2 bytes, 1 plane, packed, 12 bits. An unknown format throws
            // InvalidOperationException from GetColourSpaceId.
            return new ColourSpace(GetColourSpaceId(value), 
                                   value,
                                   GetBitsPerPixel(value) <= 8 ? 1 : 2, 
                                   1, 
                                   GetIsPacked(value), 
                                   GetBitsPerPixel(value));
        }

        public ColourSpaceId ColourSpaceId => GetColourSpaceId(Value);

        /// <summary>
        /// Only the Mono and Bayer names listed here map to an id; any other value throws instead
        /// of returning a default.
        /// </summary>
        private static ColourSpaceId GetColourSpaceId(string value)
        {
            switch (value)
            {
                case "Mono8":
                case "Mono10":
                case "Mono12":
                case "Mono16":
                case "Mono12Packed":
                    return ColourSpaceId.Mono;
                case "BayerGR8":
                case "BayerGR12":
                case "BayerGR10":
                case "BayerGR16":
                case "BayerGR12Packed":
                    return ColourSpaceId.Bayer_GRBG;
                case "BayerRG8":
                case "BayerRG12":
                case "BayerRG10":
                case "BayerRG16":
                case "BayerRG12Packed":
                    return ColourSpaceId.Bayer_RGGB;
                case "BayerGB8":
                case "BayerGB12":
                case "BayerGB10":
                case "BayerGB16":
                case "BayerGB12Packed":
                    return ColourSpaceId.Bayer_GBRG;
                case "BayerBG8":
                case "BayerBG12":
                case "BayerBG10":
                case "BayerBG16":
                case "BayerBG12Packed":
                    return ColourSpaceId.Bayer_BGGR;
                default:
                    throw new InvalidOperationException("Colour space not supported for capture yet");
            }
        }

        public bool IsPacked => GetIsPacked(Value);

        public string ColourSpaceName => Value;

        private static bool GetIsPacked(string value)
        {
            // Matches packed formats by exact name, and any name not in this list counts as
            // unpacked.
            if (value == "Mono10Packed"
                || value == "Mono12Packed"
                || value == "BayerGR12Packed"
                || value == "BayerRG12Packed"
                || value == "BayerGB12Packed"
                || value == "BayerBG12Packed")
            {
                return true;
            }
            return false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public int ColorPlanes => 1;

        /// <summary>
        /// BytesPerPixel and BytesPerPixelElement are equal because there is a single colour plane.
        /// </summary>
        public int BytesPerPixel => BitsPerPixel <= 8 ? 1 : 2;

        public int BytesPerPixelElement => BitsPerPixel <= 8 ? 1 : 2;

        /// <summary>
        /// Preview must stop before a change when the feature exists but is at present unavailable
        /// or read-only; a null feature never asks for a stop.
        /// </summary>
        public override bool StopPreviewWhenChanging => MainFeature != null 
                                                        && (!MainFeature.IsAvailable || !MainFeature.IsWritable);
    }
}
