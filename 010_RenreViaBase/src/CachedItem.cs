/*
 * Fetches a value from a supplied function and reuses it until the given lifetime has passed since
 * the last fetch.
 */
using System;

namespace RenreVia.Base
{
    public class CachedItem<T>
    {
        private readonly Func<T> _getter;
        private readonly TimeSpan _cacheLifetime;

        private object _cachedval;
        private DateTime _cacheTime;

        public CachedItem(Func<T> getter, TimeSpan cacheLifetime)
        {
            _getter = getter;
            _cacheLifetime = cacheLifetime;
        }

        public T GetValue()
        {
            // A null stored value counts as unfetched, so a getter that returns null runs on every
            // call.
            if (_cachedval == null || _cacheTime + _cacheLifetime <= DateTime.UtcNow)
            {
                _cachedval = _getter();
                _cacheTime = DateTime.UtcNow;
            }

            return (T)_cachedval;
        }
    }
}
