using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// A fixed copy of a colour space's description, taken from a camera's colour space or built
    /// from its parts. Only the effective bit depth can change afterwards.
    /// </summary>
    public class ColourSpaceInfo : IColourSpace
    {
        public ColourSpaceInfo(IColourSpace source)
            : this(source.ColourSpaceId, source.ColorPlanes, source.BitDepth, source.EffectiveBitDepth,
                source.BytesPerPixel, source.IsPacked, source.ColourSpaceName)
        {
        }

        public ColourSpaceInfo(ColourSpaceId colourSpaceId, int colorPlanes, int bitDepth, int effectiveBitDepth,
            int bytesPerPixel, bool isPacked, string colourSpaceName = null)
        {
            ColourSpaceId = colourSpaceId;
            ColorPlanes = colorPlanes;
            BitDepth = bitDepth;
            EffectiveBitDepth = effectiveBitDepth;
            BytesPerPixel = bytesPerPixel;
            IsPacked = isPacked;
            ColourSpaceName = colourSpaceName ?? MakeName();
        }

        public ColourSpaceId ColourSpaceId { get; }
        public int BytesPerPixel { get; }
        public int BytesPerPixelElement => ColorPlanes == 0 ? BytesPerPixel : BytesPerPixel / ColorPlanes;
        public int ColorPlanes { get; }
        public bool IsPacked { get; }
        public int BitDepth { get; }
        public int EffectiveBitDepth { get; private set; }
        public string ColourSpaceName { get; }

        /// <summary>
        /// Records that fewer bits than BitDepth carry data, e.g. 12 of 16.
        /// </summary>
        public void SetEffectiveBitDepth(int effectiveBitDepth)
        {
            EffectiveBitDepth = effectiveBitDepth;
        }

        /// <summary>
        /// For example RAW16 for a 16-bit Bayer space, RGB24 for three 8-bit planes.
        /// </summary>
        private string MakeName()
        {
            var prefix = ColourSpaceId.IsRaw() ? "RAW" : ColorPlanes == 1 ? "MONO" : "RGB";
            return $"{prefix}{BitDepth * ColorPlanes}";
        }

        public override string ToString()
        {
            return $"{ColourSpaceName} ({ColourSpaceId}, {ColorPlanes} planes, {BitDepth} bits ({EffectiveBitDepth} used), {BytesPerPixel} bytes per pixel{(IsPacked ? ", packed" : "")})";
        }
    }
}
