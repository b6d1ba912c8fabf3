// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: a media type kept in memory (internal).

using System;
using System.Collections.Generic;

namespace MediaFoundation
{
    internal class MediaTypeImpl : IMFMediaType
    {
        private readonly Dictionary<Guid, object> _values = new Dictionary<Guid, object>();

        public HResult SetGUID(Guid guidKey, Guid guidValue)
        {
            _values[guidKey] = guidValue;
            return HResult.S_OK;
        }

        public HResult SetUINT32(Guid guidKey, uint unValue)
        {
            _values[guidKey] = unValue;
            return HResult.S_OK;
        }

        public HResult SetUINT64(Guid guidKey, long unValue)
        {
            _values[guidKey] = unValue;
            return HResult.S_OK;
        }

        public HResult SetBlob(Guid guidKey, byte[] pBuf, int cbBufSize)
        {
            if (pBuf == null || cbBufSize < 0 || cbBufSize > pBuf.Length)
                return HResult.E_INVALIDARG;
            var copy = new byte[cbBufSize];
            Array.Copy(pBuf, copy, cbBufSize);
            _values[guidKey] = copy;
            return HResult.S_OK;
        }
    }
}
