using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    // Data that documents the properties of a colour space, which can be returned by the camera or check support levvel.
    public interface IColourSpace
    {
        ColourSpaceId ColourSpaceId { get; } // the colour space Id
        int BytesPerPixel { get; } // Bytes per pixel
        int BytesPerPixelElement { get; } // Bytes per pixel element - size of each R, G or B component

        int ColorPlanes { get; } // For RGB there are 3 color planes, for mono and Bayer 1
        bool IsPacked { get; } // True if data is packed, in which case BytesPerPixelElement should be treated as the size of the packing element.

        int BitDepth { get; }
        int EffectiveBitDepth { get; } // Defines the number of bits couunting up from 0 that are used.

        string ColourSpaceName { get; }
    }
}
