using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Drives a mount through the camera's ST4 guide port.
    /// </summary>
    public interface IST4GuideControl : IBasePropertyControl
    {
        /// <summary>
        /// Starts a guide pulse in the given direction, for the given duration in milliseconds.
        /// </summary>
        void GuideOn(GuideDirection direction, int duration);

        /// <summary>
        /// Stops any guide pulse.
        /// </summary>
        void GuideOff();
    }
}
