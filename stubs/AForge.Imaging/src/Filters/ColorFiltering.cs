// Stands in for AForge.Imaging.Filters.ColorFiltering (AForge.Imaging.dll): keeps pixels whose
// R, G and B all lie in the given ranges and paints the others with FillColor (or the reverse
// when FillOutsideRange is false).
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class ColorFiltering
    {
        public ColorFiltering() : this(new IntRange(0, 255), new IntRange(0, 255), new IntRange(0, 255)) { }

        public ColorFiltering(IntRange red, IntRange green, IntRange blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            FillOutsideRange = true;
            FillColor = new RGB(0, 0, 0);
        }

        public IntRange Red { get; set; }
        public IntRange Green { get; set; }
        public IntRange Blue { get; set; }
        public bool FillOutsideRange { get; set; }
        public RGB FillColor { get; set; }

        /// <summary>24bpp or 32bpp; an 8bpp grey pixel is tested as R = G = B and filled with FillColor.Red.</summary>
        public void ApplyInPlace(Bitmap image)
        {
            var pb = PixelBuffer.FromBitmap(image);
            var d = pb.Data;
            int n = pb.Width * pb.Height, ch = pb.Channels;
            for (int i = 0; i < n; i++)
            {
                int o = i * ch;
                int r, g, b;
                if (ch == 1) { r = g = b = d[o]; }
                else { b = d[o]; g = d[o + 1]; r = d[o + 2]; }
                bool inside = Red.IsInside(r) && Green.IsInside(g) && Blue.IsInside(b);
                if (inside != FillOutsideRange)
                {
                    if (ch == 1)
                        d[o] = FillColor.Red;
                    else
                    {
                        d[o] = FillColor.Blue;
                        d[o + 1] = FillColor.Green;
                        d[o + 2] = FillColor.Red;
                    }
                }
            }
            pb.WriteTo(image);
        }
    }
}
