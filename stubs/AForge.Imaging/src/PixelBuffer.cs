// Part of the stand-in for AForge.Imaging.dll: copies a bitmap's pixels into a tight byte array
// (B,G,R[,A] order, as GDI+ keeps them) and back. Not an AForge type; the filters share it.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging
{
    internal class PixelBuffer
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>1 for 8bpp grey, 3 for 24bpp BGR, 4 for 32bpp BGRA/BGRX.</summary>
        public int Channels { get; private set; }
        public PixelFormat Format { get; private set; }
        public byte[] Data { get; private set; }

        public PixelBuffer(int width, int height, int channels)
        {
            Width = width;
            Height = height;
            Channels = channels;
            Format = FormatFor(channels);
            Data = new byte[width * height * channels];
        }

        public static int ChannelsOf(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Format8bppIndexed: return 1;
                case PixelFormat.Format24bppRgb: return 3;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb: return 4;
            }
            throw new UnsupportedImageFormatException("Unsupported pixel format of the source image: " + format);
        }

        private static PixelFormat FormatFor(int channels)
        {
            return channels == 1 ? PixelFormat.Format8bppIndexed : channels == 3 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
        }

        /// <summary>Reads an 8bpp (grey palette), 24bpp or 32bpp bitmap.</summary>
        public static PixelBuffer FromBitmap(Bitmap bm)
        {
            var ch = ChannelsOf(bm.PixelFormat);
            var pb = new PixelBuffer(bm.Width, bm.Height, ch) { Format = bm.PixelFormat };
            var bd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, bm.PixelFormat);
            try
            {
                int row = bm.Width * ch;
                for (int y = 0; y < bm.Height; y++)
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, pb.Data, y * row, row);
            }
            finally
            {
                bm.UnlockBits(bd);
            }
            return pb;
        }

        /// <summary>Writes the pixels back into a bitmap of the same size and layout.</summary>
        public void WriteTo(Bitmap bm)
        {
            var bd = bm.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bm.PixelFormat);
            try
            {
                int row = Width * Channels;
                for (int y = 0; y < Height; y++)
                    Marshal.Copy(Data, y * row, bd.Scan0 + y * bd.Stride, row);
            }
            finally
            {
                bm.UnlockBits(bd);
            }
        }

        /// <summary>A new bitmap holding these pixels; 8bpp gets a grey palette.</summary>
        public Bitmap ToBitmap()
        {
            var bm = new Bitmap(Width, Height, Format);
            if (Channels == 1)
                SetGrayPalette(bm);
            WriteTo(bm);
            return bm;
        }

        public static void SetGrayPalette(Bitmap bm)
        {
            var pal = bm.Palette;
            var n = System.Math.Min(256, pal.Entries.Length);
            for (int i = 0; i < n; i++)
                pal.Entries[i] = Color.FromArgb(i, i, i);
            bm.Palette = pal;
        }
    }
}
