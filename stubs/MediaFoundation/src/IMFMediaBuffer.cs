// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: a media buffer.

using System;

namespace MediaFoundation
{
    public interface IMFMediaBuffer
    {
        HResult Lock(out IntPtr ppbBuffer, out int pcbMaxLength, out int pcbCurrentLength);
        HResult Unlock();
        HResult SetCurrentLength(int cbCurrentLength);
    }
}
