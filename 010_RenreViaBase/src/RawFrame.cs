/*
 * Wraps a frame's unmanaged pixel buffer together with its size and metadata, and releases the
 * buffer on Dispose through a free callback chosen at creation. CopyFrom makes an owned CoTaskMem
 * copy of a source pointer. BuildFrom adopts a lease's buffer without copying and disposes the
 * lease instead.
 */
using System;
using System.Runtime.InteropServices;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    public sealed class RawFrame : IRawFrame
    {
        private readonly Action<IntPtr> _freeMemory;

        public RawFrame(Action<IntPtr> freeMemory)
        {
            _freeMemory = freeMemory;
        }

        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        private static extern void MoveMemory(IntPtr dest, IntPtr src, Int32 size);

        public IntPtr Buffer { get; private set; }

        public int BuffSize { get; private set; }
        public RawFrameInfo Info { get; private set; }


        public void Dispose()
        {
            // Clearing Buffer after freeing stops a second Dispose from freeing the memory again.
            if (Buffer != IntPtr.Zero)
            {
                _freeMemory(Buffer);
                Buffer = IntPtr.Zero;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static RawFrame CopyFrom(IntPtr source, int length, RawFrameInfo info)
        {
            var data = Marshal.AllocCoTaskMem(length);
            MoveMemory(data, source, length);
            // The caller's source memory stays theirs; this frame frees only its own copy.
            return new RawFrame(Marshal.FreeCoTaskMem) { Buffer = data, BuffSize = length, Info = info };
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static RawFrame BuildFrom(BufferLease source, int length, RawFrameInfo info)
        {
            // BuffSize is the length passed in, not a size read from the lease. The callback
            // ignores the pointer it receives and disposes the lease.
            return new RawFrame(x => source.Dispose()) { Buffer = source.Buffer, BuffSize = length, Info = info };
        }
        
    }
}
