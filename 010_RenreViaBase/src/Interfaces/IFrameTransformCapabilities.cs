/*
 * Describes what a frame transform accepts and does: pixel formats, raw frames, image changes and
 * live mode.
 */
using System.Drawing.Imaging;
namespace RenreVia.Base.Interfaces
{
    public interface IFrameTransformCapabilities
    {
        bool SupportsPixelFormat(PixelFormat pixelFormat);
        bool AltersImage { get; }
        bool AcceptsRawFrame();
        bool RequiresLiveMode { get; }
        string Name { get; }
    }
}
