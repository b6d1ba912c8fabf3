// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a capture filter's frame counters.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IAMDroppedFrames
    {
        int GetNumDropped(out int plDropped);
        int GetNumNotDropped(out int plNotDropped);
        int GetAverageFrameSize(out int plAverageSize);
    }
}
