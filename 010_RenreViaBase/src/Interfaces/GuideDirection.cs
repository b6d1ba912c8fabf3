/*
 * Directions for IMountProxy.PulseGuide; None is the zero default.
 */
namespace RenreVia.Base.Interfaces
{
    public enum GuideDirection
    {
        None,
        North,
        South,
        East,
        West
    }
}
