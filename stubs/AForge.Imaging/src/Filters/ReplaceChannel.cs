// Stands in for AForge.Imaging.Filters.ReplaceChannel (AForge.Imaging.dll): writes an 8bpp grey
// image into one channel (RGB.R, RGB.G, RGB.B or RGB.A) of a 24bpp or 32bpp image.
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class ReplaceChannel
    {
        public ReplaceChannel(short channel, Bitmap channelImage)
        {
            Channel = channel;
            ChannelImage = channelImage;
        }

        /// <summary>
        /// Any value is accepted here and checked only in ApplyInPlace; AForge's setter itself
        /// throws ArgumentException for anything but RGB.R, G, B or A.
        /// </summary>
        public short Channel { get; set; }
        public Bitmap ChannelImage { get; set; }

        public void ApplyInPlace(Bitmap image)
        {
            var dst = PixelBuffer.FromBitmap(image);
            var src = PixelBuffer.FromBitmap(ChannelImage);
            if (src.Channels != 1)
                throw new UnsupportedImageFormatException("The channel image must be 8bpp grey.");
            if (dst.Channels == 1 || Channel < 0 || Channel >= dst.Channels)
                throw new UnsupportedImageFormatException("Cannot replace channel " + Channel + " of " + image.PixelFormat);
            if (src.Width != dst.Width || src.Height != dst.Height)
                throw new System.ArgumentException("The channel image must have the size of the image.");
            int n = dst.Width * dst.Height;
            for (int i = 0; i < n; i++)
                dst.Data[i * dst.Channels + Channel] = src.Data[i];
            dst.WriteTo(image);
        }
    }
}
