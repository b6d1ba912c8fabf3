// Stands in for AForge.Imaging.RGB (AForge.Imaging.dll): a colour, and the byte offsets of the
// channels inside a GDI+ pixel (B=0, G=1, R=2, A=3).
using System.Drawing;

namespace AForge.Imaging
{
    public class RGB
    {
        public const short R = 2;
        public const short G = 1;
        public const short B = 0;
        public const short A = 3;

        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Alpha;

        public RGB()
        {
            Alpha = 255;
        }

        public RGB(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = 255;
        }

        public RGB(Color color)
        {
            Red = color.R;
            Green = color.G;
            Blue = color.B;
            Alpha = color.A;
        }

        public Color Color
        {
            get { return Color.FromArgb(Alpha, Red, Green, Blue); }
            set { Red = value.R; Green = value.G; Blue = value.B; Alpha = value.A; }
        }
    }
}
