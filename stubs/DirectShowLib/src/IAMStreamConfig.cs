// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a capture pin's format list.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetFormat(out AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }
}
