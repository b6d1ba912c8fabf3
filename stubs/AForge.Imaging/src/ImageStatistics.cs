// Stands in for AForge.Imaging.ImageStatistics (AForge.Imaging.dll): per-channel histograms of an
// 8bpp grey, 24bpp or 32bpp image.
using System.Drawing;
using AForge.Math;

namespace AForge.Imaging
{
    public class ImageStatistics
    {
        public ImageStatistics(Bitmap image)
        {
            var pb = PixelBuffer.FromBitmap(image);
            var d = pb.Data;
            int n = pb.Width * pb.Height;
            PixelsCount = n;
            if (pb.Channels == 1)
            {
                var g = new int[256];
                int nonBlack = 0;
                for (int i = 0; i < n; i++)
                {
                    g[d[i]]++;
                    if (d[i] != 0) nonBlack++;
                }
                Gray = new Histogram(g);
                PixelsCountWithoutBlack = nonBlack;
            }
            else
            {
                var r = new int[256];
                var g = new int[256];
                var b = new int[256];
                int nonBlack = 0;
                for (int i = 0; i < n; i++)
                {
                    int o = i * pb.Channels;
                    b[d[o]]++;
                    g[d[o + 1]]++;
                    r[d[o + 2]]++;
                    if (d[o] != 0 || d[o + 1] != 0 || d[o + 2] != 0) nonBlack++;
                }
                Red = new Histogram(r);
                Green = new Histogram(g);
                Blue = new Histogram(b);
                PixelsCountWithoutBlack = nonBlack;
            }
        }

        /// <summary>True for an 8bpp image: then only Gray is set, and Red/Green/Blue are null.</summary>
        public bool IsGrayscale => Gray != null;

        public Histogram Red { get; }
        public Histogram Green { get; }
        public Histogram Blue { get; }
        public Histogram Gray { get; }

        public int PixelsCount { get; }

        /// <summary>Pixels with at least one channel above zero.</summary>
        public int PixelsCountWithoutBlack { get; }
    }
}
