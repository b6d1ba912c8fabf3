// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the video renderer's size queries.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IBasicVideo
    {
        int get_VideoWidth(out int pVideoWidth);
        int get_VideoHeight(out int pVideoHeight);
        int GetVideoSize(out int pWidth, out int pHeight);
    }
}
