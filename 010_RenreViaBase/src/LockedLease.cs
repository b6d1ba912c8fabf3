/*
 * Hands out a value while a monitor is held. Dispose calls Monitor.Exit, so the creator must
 * already have entered that lock on the thread that disposes the lease.
 */
using System;
using System.Threading;

namespace RenreVia.Base
{
    public class LockedLease<T> : IDisposable
    {
        private readonly object _lock;

        public LockedLease(T image, object @lock)
        {
            Bitmap = image;
            _lock = @lock;
        }

        public T Bitmap { get; }

        public void Dispose()
        {
            Monitor.Exit(_lock);
        }
    }
}
