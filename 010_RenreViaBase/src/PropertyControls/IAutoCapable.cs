using System;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A setting that may be left to the device (automatic) or set by hand (manual). Automatic
    /// should only be set when AutoAvailable is true.
    /// </summary>
    public interface IAutoCapable
    {
        bool ManualAvailable { get; }
        bool AutoAvailable { get; }
        bool Automatic { get; set; }
        event EventHandler<EventArgs> AutoChanged;
    }
}
