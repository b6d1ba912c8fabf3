/*
 * Holds a fixed-size block of unmanaged memory from AllocHGlobal and exposes its address, its size
 * and a settable timestamp. Dispose and the finalizer both free the block through one shared
 * cleanup path.
 */
using System;
using System.Runtime.InteropServices;

namespace RenreVia.Base.FileWriters
{
    class WriteBuffer : IDisposable
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        private IntPtr _copyBuffer;

        public WriteBuffer(int bufferSize)
        {
            Size = (uint)bufferSize;
            // If allocation throws, the pointer is still zero, so a finalizer run on this object
            // frees nothing.
            _copyBuffer = Marshal.AllocHGlobal(bufferSize);
        }

        public IntPtr MemoryBlock { get { return _copyBuffer; } }
        public uint Size { get; }

        public DateTime TimeStamp { get; set; }

        public void Dispose()
        {
            Cleanup();
            GC.SuppressFinalize(this);
        }

        ~WriteBuffer()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            if (_copyBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_copyBuffer);
                // Zeroing the pointer makes repeated Dispose calls harmless.
                _copyBuffer = IntPtr.Zero;
            }
        }
    }
}
