/*
 * Ways a capture is bounded: none, frame count, time, or one frame.
 */
namespace RenreVia.UI
{
    public enum CaptureLimitType
    {
        Unlimited,
        FrameLimited,
        TimeLimited,
        SingleFrame
    }
}
