// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a capture filter's frame counters.
using System;
using System.Drawing;

namespace DirectShowLib
{
    // Windows' interface id, by which FindInterface and BindToObject look the interface up.
    [System.Runtime.InteropServices.Guid("C6E13344-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMDroppedFrames
    {
        int GetNumDropped(out int plDropped);
        int GetNumNotDropped(out int plNotDropped);
        int GetAverageFrameSize(out int plAverageSize);
    }
}
