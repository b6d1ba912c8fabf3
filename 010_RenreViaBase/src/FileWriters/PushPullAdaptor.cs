/*
 * Passes one item at a time from a pushing thread to a pulling thread using two auto-reset events.
 * Push stores and signals the item. Pull signals that the previous item is done, then waits for
 * the next one. WaitForPull lets the pusher wait, with a timeout, for that done signal. Only one
 * item is held, so a second push before a pull overwrites the first.
 */
using System;
using System.Threading;

namespace RenreVia.Base.FileWriters
{
    internal class PushPullAdaptor<T> : IDisposable
    {
        AutoResetEvent _itemAvaliableEvent = new AutoResetEvent(false);
        AutoResetEvent _itemProcessedEvent = new AutoResetEvent(false);
        private T _pendingItem;
        /// <summary>
        /// The first Pull has no earlier item to acknowledge.
        /// </summary>
        private bool _first = true;

        public T Pull()
        {
            if (!_first)
                _itemProcessedEvent.Set();
            _first = false;
            _itemAvaliableEvent.WaitOne();
            return _pendingItem;
        }

        public void Push(T item)
        {
            _pendingItem = item;
            try
            {
                // A push that races with Dispose is ignored instead of throwing.
                _itemAvaliableEvent?.Set();
            }
            catch (ObjectDisposedException) { }
        }

        public bool WaitForPull(int timeout)
        {
            return _itemProcessedEvent.WaitOne(timeout);
        }

        public void Dispose()
        {
            _itemAvaliableEvent?.Dispose();
            _itemAvaliableEvent = null;
            _itemProcessedEvent?.Dispose();
            _itemProcessedEvent = null;
        }
    }
}
