// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a pin's start control.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IAMStreamControl
    {
        int StartAt(DsLong ptStart, int dwCookie);
    }
}
