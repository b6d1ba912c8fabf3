/*
 * Preview window contract: a video window handle, initialization with a MultiCaptureProvider, and
 * the video area's rectangle.
 */
using System.Drawing;
using System.Windows.Forms;
using RenreVia.Models;

namespace RenreVia.UI
{
    public interface IPreviewWindow
    {
        IWin32Window VideoHWND { get; }

        void Initialize(MultiCaptureProvider captureProvider);

        Rectangle GetVideoRectangle();
    }
}
