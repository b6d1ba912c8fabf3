// Stands in for AForge.Imaging.Filters.Grayscale (AForge.Imaging.dll): weighted sum of R, G and B
// into a new 8bpp grey image.
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class Grayscale
    {
        public readonly double RedCoefficient;
        public readonly double GreenCoefficient;
        public readonly double BlueCoefficient;

        public Grayscale(double cr, double cg, double cb)
        {
            RedCoefficient = cr;
            GreenCoefficient = cg;
            BlueCoefficient = cb;
        }

        /// <summary>24bpp or 32bpp in; a new 8bpp image out. An 8bpp source is copied as it is.</summary>
        public Bitmap Apply(Bitmap image)
        {
            var src = PixelBuffer.FromBitmap(image);
            var dst = new PixelBuffer(src.Width, src.Height, 1);
            int n = src.Width * src.Height;
            if (src.Channels == 1)
            {
                System.Array.Copy(src.Data, dst.Data, n);
                return dst.ToBitmap();
            }
            for (int i = 0; i < n; i++)
            {
                int o = i * src.Channels;
                var v = RedCoefficient * src.Data[o + 2] + GreenCoefficient * src.Data[o + 1] + BlueCoefficient * src.Data[o];
                dst.Data[i] = (byte)System.Math.Max(0, System.Math.Min(255, v));
            }
            return dst.ToBitmap();
        }
    }
}
