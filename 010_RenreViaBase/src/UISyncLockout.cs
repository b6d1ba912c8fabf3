using System;

namespace RenreVia.Base
{
    /// <summary>
    /// Marks worker threads (grab, process and write threads) that must never wait synchronously
    /// for the UI thread, because the UI thread may itself be waiting for them. UI helpers check
    /// the mark and post to the UI instead of blocking.
    /// </summary>
    public static class UISyncLockout
    {
        [ThreadStatic]
        private static bool _lockedOut;

        /// <summary>
        /// Marks the calling thread for the rest of its life
        /// </summary>
        public static void LockoutThread()
        {
            _lockedOut = true;
        }

        /// <summary>
        /// True when the calling thread has been marked by LockoutThread
        /// </summary>
        public static bool IsThreadLockedOut => _lockedOut;
    }
}
