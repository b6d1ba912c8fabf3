// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a media sample.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IMediaSample
    {
        int GetPointer(out IntPtr ppBuffer);
        int GetSize();
        int SetTime(DsLong pTimeStart, DsLong pTimeEnd);
        int SetSyncPoint(bool bIsSyncPoint);
        int SetActualDataLength(int len);
    }
}
