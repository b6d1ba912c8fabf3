namespace RenreVia.Base.Interfaces
{
    public enum ColourSpaceId
    {
        /// <summary>
        /// Explicit values fix each colour space's number whatever the declaration order.
        /// </summary>
        Mono = 0,
        // BGR names the same colour layout as RGB (bytes in B, G, R order, as GDI+ stores them);
        // it is declared before RGB so that the value prints as RGB.
        BGR = 1,
        RGB = 1,
        Bayer_RGGB = 2,
        Bayer_GRBG = 3,
        Bayer_GBRG = 4,
        Bayer_BGGR = 5,
        Bayer_CYYM = 6,
        Bayer_YMCY = 7,
        Bayer_MYYC = 8,
        Bayer_Unknown = 9
    }
}
