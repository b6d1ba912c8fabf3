// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a capture pin's format list.
using System;
using System.Drawing;

namespace DirectShowLib
{
    // Windows' interface id, by which FindInterface and BindToObject look the interface up.
    [System.Runtime.InteropServices.Guid("C6E13340-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetFormat(out AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }
}
