using System.Drawing;

namespace RenreVia.Base
{
    /// <summary>
    /// A preview target: something frames are handed to for display.
    /// </summary>
    public interface IImageDisplay
    {
        /// <summary>
        /// Takes ownership of the reference: the display disposes it when done, or at once when
        /// the frame is dropped because the display is busy.
        /// </summary>
        void DisplayFrame(FrameReference frameToDisplay);

        Point Location { get; set; }
        Size Size { get; set; }
    }
}
