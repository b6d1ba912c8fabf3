/*
 * Names three background subtraction modes: none, a simple offset or a smoothed offset.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    public enum BackgroundSubtractionMode
    {
        None,
        SimpleOffset,
        SmoothedOffset,
    }
}
