using System.Drawing;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Size and offset (pan/tilt) of the region a camera reads out. Offset may only be used when
    /// HasPanTilt is true.
    /// </summary>
    public interface IResolutionPanTiltControl
    {
        Size MaximumSize { get; }
        Size MinimumSize { get; }
        bool CanChangeHeight { get; }
        bool CanChangeWidth { get; }
        Size Size { get; set; }
        bool HasPanTilt { get; }
        Point Offset { get; set; }

        /// <summary>
        /// Adjusts a requested size to one the camera accepts.
        /// </summary>
        void ValidateSize(ref long width, ref long height);

        void Refresh();
        int LoadOrder { get; }
    }
}
