/*
 * Describes a pixel format by its id, name, bytes per element, number of planes, packing and bit
 * depth, and derives the bytes per pixel from them.
 */
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    public class ColourSpace : IColourSpace
    {
        public string Name { get; set; }
        public int BytesPerPixelElement { get; set; }
        /// <summary>
        /// Element size times planes, e.g. 2 × 3 = 6 bytes.
        /// </summary>
        public int BytesPerPixel => BytesPerPixelElement * ColorPlanes;
        public int ColorPlanes { get; set; }
        public int BitDepth { get; set; }
        public ColourSpaceId ColourSpaceId { get; set; }
        public int EffectiveBitDepth { get; set; }
        public string ColourSpaceName => Name;
        public bool IsPacked { get; set; }

        public ColourSpace(ColourSpaceId id, string name, int bytesPerPixelElement, int planes, bool packed, int bitDepth)
        {
            ColourSpaceId = id;
            Name = name;
            BytesPerPixelElement = bytesPerPixelElement;
            ColorPlanes = planes;
            IsPacked = packed;
            BitDepth = bitDepth;
            // Effective depth starts equal to the full bit depth and is settable separately.
            EffectiveBitDepth = bitDepth;
        }

        /// <summary>
        /// Formats the value through ColourSpaceInfo.
        /// </summary>
        public override string ToString()
        {
            return new ColourSpaceInfo(this).ToString();
        }
    }
}
