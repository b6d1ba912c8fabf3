/*
 * How well a writer handles a format, ranked numerically from NotSupported (0) to Optimal (3).
 */
namespace RenreVia.Base.Interfaces
{
    public enum ColourSpaceSupportLevel
    {
        NotSupported,
        Lossy,
        Inefficient,
        Optimal
    }
}
