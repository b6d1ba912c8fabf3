// Stands in for AForge.Imaging.Filters.GaussianBlur (AForge.Imaging.dll): blurs an 8bpp, 24bpp or
// 32bpp image in place with a Size x Size Gaussian kernel (sigma 0.5..5, size odd 3..21).
using System;
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class GaussianBlur
    {
        private double _sigma = 1.4;
        private int _size = 5;

        public GaussianBlur() { }

        public GaussianBlur(double sigma)
        {
            Sigma = sigma;
        }

        public GaussianBlur(double sigma, int size)
        {
            Sigma = sigma;
            Size = size;
        }

        public double Sigma
        {
            get { return _sigma; }
            set { _sigma = System.Math.Max(0.5, System.Math.Min(5.0, value)); }
        }

        public int Size
        {
            get { return _size; }
            set { _size = System.Math.Max(3, System.Math.Min(21, value | 1)); }
        }

        public void ApplyInPlace(Bitmap image)
        {
            var pb = PixelBuffer.FromBitmap(image);
            Blur(pb);
            pb.WriteTo(image);
        }

        public Bitmap Apply(Bitmap image)
        {
            var pb = PixelBuffer.FromBitmap(image);
            Blur(pb);
            return pb.ToBitmap();
        }

        /// <summary>
        /// This stub uses exact, unnormalised Gaussian weights in two one-dimensional passes.
        /// AForge's GaussianBlur runs an integer-rounded two-dimensional kernel through its
        /// Convolution filter, so pixel values can differ slightly by rounding.
        /// </summary>
        private double[] Kernel()
        {
            int r = _size / 2;
            var k = new double[_size];
            for (int i = -r; i <= r; i++)
                k[i + r] = System.Math.Exp(-(i * i) / (2 * _sigma * _sigma));
            return k;
        }

        /// <summary>
        /// Separable blur of the colour channels (alpha is left alone). At the edges only the
        /// weights that fall inside the image are used, and they are renormalised.
        /// </summary>
        private void Blur(PixelBuffer pb)
        {
            int w = pb.Width, h = pb.Height, ch = pb.Channels;
            int colours = System.Math.Min(ch, 3);
            var k = Kernel();
            int r = _size / 2;
            var d = pb.Data;
            var tmp = new double[w * h * ch];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < colours; c++)
                    {
                        double s = 0, ws = 0;
                        for (int i = -r; i <= r; i++)
                        {
                            int xx = x + i;
                            if (xx < 0 || xx >= w) continue;
                            s += k[i + r] * d[(y * w + xx) * ch + c];
                            ws += k[i + r];
                        }
                        tmp[(y * w + x) * ch + c] = s / ws;
                    }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < colours; c++)
                    {
                        double s = 0, ws = 0;
                        for (int i = -r; i <= r; i++)
                        {
                            int yy = y + i;
                            if (yy < 0 || yy >= h) continue;
                            s += k[i + r] * tmp[(yy * w + x) * ch + c];
                            ws += k[i + r];
                        }
                        d[(y * w + x) * ch + c] = (byte)System.Math.Max(0, System.Math.Min(255, System.Math.Round(s / ws)));
                    }
        }
    }
}
