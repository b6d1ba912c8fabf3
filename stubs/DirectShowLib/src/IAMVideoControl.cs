// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a capture pin's frame rate list.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IAMVideoControl
    {
        int GetMaxAvailableFrameRate(IPin pPin, int iIndex, Size Dimensions, out long MaxAvailableFrameRate);
        int GetFrameRateList(IPin pPin, int iIndex, Size Dimensions, out int ListSize, out IntPtr FrameRates);
    }
}
