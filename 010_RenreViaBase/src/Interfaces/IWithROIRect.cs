/*
 * Sets a region of interest, returning success, and reports whether ROI is supported or required.
 */
using System.Drawing;

namespace RenreVia.Base.Interfaces
{
    public interface IWithROIRect
    {
        bool SetROIRect(Rectangle value);
        bool SupportsROI { get; }

        bool RequiresROI { get; }
    }
}
