// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the graph's event sink.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IMediaEventSink
    {
        int Notify(EventCode evCode, IntPtr evParam1, IntPtr evParam2);
    }
}
