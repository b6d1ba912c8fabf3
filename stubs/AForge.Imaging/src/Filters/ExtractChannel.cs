// Stands in for AForge.Imaging.Filters.ExtractChannel (AForge.Imaging.dll): one channel of a
// 24bpp or 32bpp image as a new 8bpp grey image. The channel is RGB.R, RGB.G, RGB.B or RGB.A.
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class ExtractChannel
    {
        public ExtractChannel(short channel)
        {
            Channel = channel;
        }

        public short Channel { get; set; }

        public Bitmap Apply(Bitmap image)
        {
            var src = PixelBuffer.FromBitmap(image);
            if (src.Channels == 1 || Channel < 0 || Channel >= src.Channels)
                throw new UnsupportedImageFormatException("Cannot extract channel " + Channel + " from " + image.PixelFormat);
            var dst = new PixelBuffer(src.Width, src.Height, 1);
            int n = src.Width * src.Height;
            for (int i = 0; i < n; i++)
                dst.Data[i] = src.Data[i * src.Channels + Channel];
            return dst.ToBitmap();
        }
    }
}
