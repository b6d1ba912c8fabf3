/*
 * Decides, frame by frame, whether to display each incoming frame. It aims at a rate produced by a
 * PI controller fed from a thread-load monitor, clamped between the minimum and maximum rates.
 * Each call measures the time since the previous call, spends it from a wait budget and shows the
 * frame once the budget runs out. A queue of the last two seconds of decisions supports the
 * displayed-rate figure. The constructor publishes the new object as Instance, replacing any
 * earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.Base
{
    class FrameLimiter : IDisposable
    {
        private readonly PIController _picontrol;
        private readonly ThreadLoadMonitor _threadLoadMonitor;
        private double _toWait;
        private readonly double _maxRate;
        private readonly double _minRate;

        public static FrameLimiter Instance { get; private set; }

        public double ThreadLoad => _picontrol.SensorValue;
        private DateTime _lastFrame = DateTime.MinValue;
        private readonly Queue<(DateTime, bool)> _recentFrames = new Queue<(DateTime, bool)>();

        /// <summary> Creates a frame limiter object whose target FPS is kept between minRate and maxRate. 
        /// Set minRate and maxRate to both be the desired fixed FPS. </summary>
        /// <param name="minRate">Minimum target rate (must be greater than 0)</param>
        /// <param name="maxRate">Maximum target rate (must be greater than 0)</param>
        public FrameLimiter(double minRate, double maxRate)
        {
            _maxRate = maxRate;
            _minRate = minRate;
            _threadLoadMonitor = new ThreadLoadMonitor(2.0);
            _picontrol = new PIController(_threadLoadMonitor, minRate, maxRate)
            {
                SensorTarget = 0.75,
                P_Parameter = 50,
                I_Parameter = -20,
                ControlTarget = 30
            };
            Instance = this;
        }

        /// <summary>
        /// On the first call the elapsed time is measured from DateTime.MinValue, so the budget
        /// drops far below zero, is reset to 0 and the frame is shown. Entries are enqueued in time
        /// order, so the pruning loop can stop at the first one younger than two seconds.
        /// </summary>
        public bool ShouldShowFrame()
        {
            var now = DateTime.UtcNow;
            var ms = (now - _lastFrame).TotalMilliseconds;
            _lastFrame = now;
            var result = ShouldShowFrame(ms);
            _recentFrames.Enqueue((DateTime.UtcNow, result));
            while (_recentFrames.Count > 0)
            {
                var t = _recentFrames.Peek();
                if ((DateTime.UtcNow - t.Item1).TotalSeconds < 2)
                    break;
                _recentFrames.Dequeue();
            }
            return result;
        }

        /// <summary>
        /// Divides the number of shown frames in the window by the age of its oldest entry: 30
        /// shown frames with the oldest 1.5 s ago give 20 fps. Fewer than two shown frames give 0.
        /// </summary>
        private void PulseMonitoringUI()
        {
            var frameCount = _recentFrames.Count(x => x.Item2); //Count the number of frames output during this period.
            if (frameCount > 1)
            {
                var elapsed = DateTime.UtcNow - _recentFrames.Peek().Item1;
                DisplayedFrameRate = frameCount / elapsed.TotalSeconds;
            }
            else
                DisplayedFrameRate = 0;
            UIMonitoringForm.Instance.Pulse();
        }

        public double DisplayedFrameRate { get; set; }

        /// <summary>
        /// At 25 fps the interval is 40 ms. With 10 ms left and 16 ms elapsed, the budget falls to
        /// −6, the frame is shown and the budget becomes 34. Carrying the remainder keeps the
        /// average rate on target, and clamping at 0 stops a long gap from releasing a burst of
        /// frames.
        /// </summary>
        private bool ShouldShowFrame(double elapsed)
        {
            TargetFrameRate = GetTargetFrameRate();
            var waitTimeMs = 1000.0 / TargetFrameRate;
            _toWait -= elapsed;
            if (_toWait < 0)
            {
                _toWait += waitTimeMs;
                if (_toWait < 0)
                    _toWait = 0;
                return true;
            }
            return false;
        }

        public double TargetFrameRate { get; set; }

        private double GetTargetFrameRate()
        {
            var transformed = _picontrol.GetControlValue();
            return Math.Max(_minRate, Math.Min(_maxRate, transformed));
        }

        public void Dispose()
        {
            _threadLoadMonitor.Dispose();
        }
    }
}
