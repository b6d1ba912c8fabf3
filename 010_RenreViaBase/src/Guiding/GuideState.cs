/*
 * States a guiding implementation reports; Unknown is the zero default.
 */
namespace RenreVia.Base.Guiding
{
    public enum GuideState
    {
        Unknown,
        Stopped,
        Looping,
        Calibrating,
        Guiding,
        Paused,
        LostLock
    }
}
