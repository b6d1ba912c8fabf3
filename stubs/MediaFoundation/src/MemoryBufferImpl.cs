// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: a memory buffer in unmanaged memory (internal).

using System;
using System.Runtime.InteropServices;

namespace MediaFoundation
{
    internal class MemoryBufferImpl : IMFMediaBuffer, IDisposable
    {
        private IntPtr _memory;
        private readonly int _maxLength;
        private int _currentLength;

        public MemoryBufferImpl(int maxLength)
        {
            _maxLength = maxLength;
            _memory = Marshal.AllocHGlobal(Math.Max(1, maxLength));
        }

        public HResult Lock(out IntPtr ppbBuffer, out int pcbMaxLength, out int pcbCurrentLength)
        {
            ppbBuffer = _memory;
            pcbMaxLength = _maxLength;
            pcbCurrentLength = _currentLength;
            return HResult.S_OK;
        }

        public HResult Unlock()
        {
            return HResult.S_OK;
        }

        public HResult SetCurrentLength(int cbCurrentLength)
        {
            if (cbCurrentLength < 0 || cbCurrentLength > _maxLength)
                return HResult.E_INVALIDARG;
            _currentLength = cbCurrentLength;
            return HResult.S_OK;
        }

        /// <summary>
        /// The unmanaged block is freed only here and not when the buffer is simply dropped, unlike
        /// Media Foundation's reference-counted buffers.
        /// </summary>
        public void Dispose()
        {
            if (_memory != IntPtr.Zero)
                Marshal.FreeHGlobal(_memory);
            _memory = IntPtr.Zero;
        }
    }
}
