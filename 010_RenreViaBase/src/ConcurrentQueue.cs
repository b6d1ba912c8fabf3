/*
 * Wraps a Queue<T> so that every access runs under one private lock, letting threads hand
 * disposable items to each other. Dequeue returns null instead of throwing when the queue is
 * empty.
 */
using System;
using System.Collections.Generic;

namespace RenreVia.Base
{
    internal class ConcurrentQueue<T> : IDisposable where T : class, IDisposable
    {
        private readonly object _lock = new object();

        private readonly Queue<T> _queue = new Queue<T>();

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
                // Items still queued when Dispose runs are owned by the queue, so each is disposed
                // here. The lock stops other threads from adding or taking items while it drains.
                while (_queue.Count > 0)
                {
                    var toDispose = _queue.Dequeue();
                    toDispose.Dispose();
                }
            }
        }

        public void Enqueue(T newObject)
        {
            lock (_lock) _queue.Enqueue(newObject);
        }

        public T Dequeue()
        {
            lock (_lock)
            {
                if (_queue.Count == 0)
                {
                    return default(T);
                }
                return _queue.Dequeue();
            }
        }
    }
}
