/*
 * Wraps a memory block allocated elsewhere and hands it back through the supplied free callback on
 * disposal.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RenreVia.Base.Memory
{
    internal class UnPooledBuffer  : LockableMemoryBuffer
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private readonly uint _bufferSize;
        private readonly Action<IntPtr,uint> _freeFunc;
        private IntPtr _buffer;

        public UnPooledBuffer(IntPtr buffer, uint bufferSize, Action<IntPtr,uint> freeFunc) 
            : base(bufferSize, BufferCategory.Unpooled)
        {
            _bufferSize = bufferSize;
            _freeFunc = freeFunc;
            _buffer = buffer;

        }

        public override IntPtr Buffer => _buffer;


        protected override void Dispose(bool disposing)
        {
            // The callback gets the pointer and original size once; zeroing the pointer afterwards
            // makes a second Dispose skip the free.
            if (Buffer != IntPtr.Zero)
            {
                _freeFunc(Buffer, _bufferSize);
            }
            _buffer = IntPtr.Zero;

            base.Dispose(disposing);
        }
    }
}
