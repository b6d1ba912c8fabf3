/*
 * Holds a lock on a LockableMemoryBuffer for the span of a using block: the constructor locks it,
 * Dispose unlocks it with the same tracking flag, and Buffer reads the pointer straight from the
 * locked buffer.
 */
using System;

namespace RenreVia.Base.Memory
{
    public sealed class BufferAccessLease : IBufferAccessLease
    {
        private readonly LockableMemoryBuffer _lockableMemoryBuffer;
        private readonly bool _trackLockUnlock;

        public BufferAccessLease(LockableMemoryBuffer lockableMemoryBuffer, bool trackLockUnlock) 
        {
            _lockableMemoryBuffer = lockableMemoryBuffer;
            _trackLockUnlock = trackLockUnlock;
            _lockableMemoryBuffer.Lock(trackLockUnlock);
        }

        public void Dispose()
        {
            _lockableMemoryBuffer.Unlock(_trackLockUnlock);
        }

        public IntPtr Buffer => _lockableMemoryBuffer.Buffer;
    }
}
