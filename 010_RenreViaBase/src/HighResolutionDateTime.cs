using System;
using System.Diagnostics;

namespace RenreVia.Base
{
    /// <summary>
    /// A UTC clock with Stopwatch resolution: the wall clock is read once and then advanced by a
    /// Stopwatch, and re-read whenever the two drift more than 50 ms apart (e.g. after the system
    /// clock is changed).
    /// </summary>
    public static class HighResolutionDateTime
    {
        private static readonly object _lock = new object();
        private static readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private static DateTime _baseTime = DateTime.UtcNow;
        private static TimeSpan _baseElapsed = TimeSpan.Zero;
        private static readonly TimeSpan _maxDrift = TimeSpan.FromMilliseconds(50);

        public static DateTime UtcNow
        {
            get
            {
                lock (_lock)
                {
                    var elapsed = _stopwatch.Elapsed;
                    var now = _baseTime + (elapsed - _baseElapsed);
                    var wall = DateTime.UtcNow;
                    if ((now - wall).Duration() > _maxDrift)
                    {
                        _baseTime = wall;
                        _baseElapsed = elapsed;
                        now = wall;
                    }
                    return now;
                }
            }
        }
    }
}
