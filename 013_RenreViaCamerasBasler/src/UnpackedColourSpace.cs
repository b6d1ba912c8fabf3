/*
 * Copies a colour space but reports it as unpacked and debayerable, with any depth above 8 widened
 * to 16, while EffectiveBitDepth keeps the source depth. A 12-bit packed Bayer source gives
 * BitDepth 16, EffectiveBitDepth 12 and 2 bytes per pixel. The values are copied once at
 * construction and do not follow the source afterwards.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// We ask the native unpacker to upsample where appropriate, so we need
    /// our "unpacked" colourspace to actually reflect that.
    /// </summary>
    internal class UnpackedColourSpace: IColourSpace
    {
        public UnpackedColourSpace(IColourSpace impl)
        {
            EffectiveBitDepth = impl.EffectiveBitDepth;
            ColourSpaceId = impl.ColourSpaceId;
            ColorPlanes = impl.ColorPlanes;
            BytesPerPixel = impl.BytesPerPixel;
            BitDepth = impl.BitDepth > 8 ? 16 : 8;
        }

        public ColourSpaceId ColourSpaceId { get; set; }
        public int BytesPerPixel { get; set; }
        public int BytesPerPixelElement => BytesPerPixel / ColorPlanes;
        public int ColorPlanes { get; set; }
        public bool IsPacked => false;
        public int BitDepth { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool Debayer => true;

        public int EffectiveBitDepth { get; set; }

        public string ColourSpaceName => ColourSpaceId + " " + BitDepth + " bit";
    }
}
