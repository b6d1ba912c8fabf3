// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a capture pin's frame rate list.
using System;
using System.Drawing;

namespace DirectShowLib
{
    // Windows' interface id, by which FindInterface and BindToObject look the interface up.
    [System.Runtime.InteropServices.Guid("6a2e0670-28e4-11d0-a18c-00a0c9118956")]
    public interface IAMVideoControl
    {
        int GetMaxAvailableFrameRate(IPin pPin, int iIndex, Size Dimensions, out long MaxAvailableFrameRate);
        int GetFrameRateList(IPin pPin, int iIndex, Size Dimensions, out int ListSize, out IntPtr FrameRates);
    }
}
