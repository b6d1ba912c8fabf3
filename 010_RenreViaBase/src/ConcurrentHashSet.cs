/*
 * Wraps a HashSet so every operation runs under one ReaderWriterLockSlim. Add, Remove and Clear
 * take the write lock, which excludes all other callers, while Contains, All and Count share the
 * read lock and can run at the same time. Each method releases its lock in a finally block, so an
 * exception from the inner set does not leave the lock held. Disposing the set disposes the lock,
 * and later calls then throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RenreVia.Base
{
    public class ConcurrentHashSet<T> : IDisposable
    {
        /// <summary>
        /// Recursion support lets a thread that already holds the lock enter it again, such as a
        /// read inside a write, instead of getting a LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly HashSet<T> _hashSet = new HashSet<T>();

        public bool Add(T item)
        {
            _lock.EnterWriteLock();
            try
            {
                return _hashSet.Add(item);
            }
            finally
            {
                if (_lock.IsWriteLockHeld)
                    _lock.ExitWriteLock();
            }
        }

        public void Clear()
        {
            _lock.EnterWriteLock();
            try
            {
                _hashSet.Clear();
            }
            finally
            {
                if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
            }
        }

        public bool Contains(T item)
        {
            _lock.EnterReadLock();
            try
            {
                return _hashSet.Contains(item);
            }
            finally
            {
                if (_lock.IsReadLockHeld) _lock.ExitReadLock();
            }
        }

        public List<T> All()
        {
            _lock.EnterReadLock();
            try
            {
                // ToList copies the members into a new list while the read lock is held, so
                // callers can enumerate it after the lock is released without seeing later
                // changes.
                return _hashSet.ToList();
            }
            finally
            {
                if (_lock.IsReadLockHeld) _lock.ExitReadLock();
            }
        }

        public bool Remove(T item)
        {
            _lock.EnterWriteLock();
            try
            {
                return _hashSet.Remove(item);
            }
            finally
            {
                if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
            }
        }

        public int Count
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    return _hashSet.Count;
                }
                finally
                {
                    if (_lock.IsReadLockHeld) _lock.ExitReadLock();
                }
            }
        }

        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed lock is released, and only on the Dispose path; the finalizer passes
        /// false and releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _lock?.Dispose();
            }

        }

        ~ConcurrentHashSet()
        {
            Dispose(false);
        }
    }
}
