/*
 * Outcomes of a frame filter; CaptureFrame is an alias sharing KeepFrame's value.
 */
namespace RenreVia.Base
{
    public enum FilterState
    {
        KeepFrame,
        CaptureFrame = KeepFrame,
        DiscardFrame,
        AsPrevious,
        Pending,
    }
}
