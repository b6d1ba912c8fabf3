// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a bitmap header (BITMAPINFOHEADER layout, 40 bytes).

using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }
}
