// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a video format block (VIDEOINFOHEADER layout).

using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        // The source and target rectangles (left, top, right, bottom each) keep the layout; no
        // caller reads them.
        private int _srcLeft, _srcTop, _srcRight, _srcBottom;
        private int _dstLeft, _dstTop, _dstRight, _dstBottom;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
    }
}
