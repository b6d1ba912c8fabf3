/*
 * Counts Tick calls and writes the rate and the shortest and longest intervals between ticks to
 * Trace, then resets the counters for the next window.
 */
using System;
using System.Diagnostics;

namespace RenreVia.Base
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class RateMeasure
    {
        private readonly string _name;
        private int _count;
        private double _maxElapsed;
        private DateTime _last = DateTime.MinValue;
        private readonly Stopwatch _sw = new Stopwatch();
        private double _minElapsed = 9999999;

        public RateMeasure(string name)
        {
            _name = name;
        }

        public void Tick()
        {
            _count++;
            var now = DateTime.UtcNow;
            // The stopwatch is only started by the first Restart, so the first interval reads as
            // 0.
            var elapsed = _sw.Elapsed.TotalMilliseconds;
            _sw.Restart();
            if (elapsed < _minElapsed)
                _minElapsed = elapsed;
            if (elapsed > _maxElapsed)
                _maxElapsed = elapsed;
            // Reports once more than five seconds have passed since the last report and more than
            // five ticks have arrived; 150 ticks in 5.0 s print 30.00 fps.
            if (now - _last > TimeSpan.FromSeconds(5) && _count > 5)
            {
                Trace.WriteLine(string.Format("{0} rate is {1:F2} fps, Min Interval = {2:F2}ms, Max Interval = {3:F2}", _name, _count / (now - _last).TotalSeconds, _minElapsed, _maxElapsed));
                _minElapsed = 99999999;
                _maxElapsed = 0;
                _last = now;
                _count = 0;
            }
        }
    }
}
