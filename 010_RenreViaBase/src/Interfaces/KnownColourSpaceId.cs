namespace RenreVia.Base.Interfaces
{
    /// <summary>
    /// The colour spaces every writer can be asked about by name, as ColourSpaceId constants so
    /// they compare directly with a ColourSpaceId.
    /// </summary>
    public static class KnownColourSpaceId
    {
        public const ColourSpaceId Mono = ColourSpaceId.Mono;
        public const ColourSpaceId RGB = ColourSpaceId.RGB;
    }
}
