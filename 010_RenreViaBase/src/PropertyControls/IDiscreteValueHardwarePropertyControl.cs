using System;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A list setting backed by a separate device (such as a filter wheel) that can be connected
    /// and disconnected.
    /// </summary>
    public interface IDiscreteValueHardwarePropertyControl : IDiscreteValuePropertyControl
    {
        bool Connected { get; set; }
        event EventHandler<EventArgs> ConnectedChanged;
    }
}
