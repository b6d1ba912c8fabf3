// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: an attribute store.

using System;

namespace MediaFoundation
{
    public interface IMFAttributes
    {
        HResult SetGUID(Guid guidKey, Guid guidValue);
        HResult SetUINT32(Guid guidKey, uint unValue);
        HResult SetBlob(Guid guidKey, byte[] pBuf, int cbBufSize);
    }
}
