/*
 * Holds disposable items in first-in, first-out order behind a single lock, so producers can
 * enqueue while a consumer polls with Dequeue or blocks in WaitFor. Dispose disposes each item
 * still queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    // Thread safe queue that contains disposable objects
    // Once Dispose has been called, no further enqueueing is possible
    
    // ReSharper disable once InconsistentlySynchronizedField
    internal class ConcurrentQueue<T> : IDisposable where T : class, IDisposable
    {
        private readonly object _lock = new object();
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly AutoResetEvent _frameReadyEvent = new AutoResetEvent(false);

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count;
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                while (_queue.Count > 0)
                {
                    _queue.Dequeue().Dispose();
                }
            }
        }

        public void Enqueue(T newObject)
        {
            lock (_lock)
            {
                _queue.Enqueue(newObject);
                // The event is set only when the queue goes from empty to one item; WaitFor
                // re-checks the queue after each wait of at most 1 ms, so a missed signal costs at
                // most that wait.
                if (_queue.Count == 1)
                {
                    _frameReadyEvent.Set();
                }
            }
        }

        /// <summary>
        /// Tries up to ms times, each failure followed by a wait of at most 1 ms, so ms = 50
        /// returns null after roughly 50 ms or more; the default waits about 24.8 days.
        /// </summary>
        public T WaitFor(int ms = int.MaxValue)
        {
            for (int i = 0; i < ms; i++)
            {
                var result = Dequeue();
                if (result != null)
                {
                    return result;
                }

                _frameReadyEvent.WaitOne(1);
            }

            return null;
        }

        public T Dequeue()
        {
            lock (_lock)
            {
                // An empty queue gives null instead of throwing, which relies on T being a
                // reference type.
                return _queue.Count == 0 ? null : _queue.Dequeue();
            }
        }
    }
}
