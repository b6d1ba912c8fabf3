/*
 * Keeps line count, horizontal blank and pixel clock in step with the chosen exposure and with the
 * frame rate actually reached. A change to exposure, Hb or pixel clock clears the observed history
 * and learned limits, then recomputes the settings and writes them under a lock. The camera's
 * FrameReady event records arrival times in a queue of at most 20, and the observed rate is
 * computed from that queue. A background thread checks every 250 ms. While Hb auto is on, it
 * raises Hb when frames are being dropped and lowers it when the rate meets expectation.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using RenreVia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.BriroBex.SDKWrapper;

namespace RenreVia.Cameras.BriroBex
{
    /// <summary>
    /// Manages the BriroBex parameters that we don't want the user
    /// to have direct access to. It monitors the frame rate
    /// and adjusts these parameters to make the most of the frame rate we can get.
    /// </summary>
    internal class FrameSettingsController : IDisposable
    {
        private readonly MyBriroBexCamera _camera;

        // taken from UI
        private int _exposure;
        /// <summary>
        /// Frames per second predicted by FrameSettings after the last write; it stays zero until
        /// the first UpdateSettings.
        /// </summary>
        private double _expectedFrameRate;
        /// <summary>
        /// Measured from queued arrival times and reset to zero after every settings change;
        /// NotDroppingAnyFrames treats zero as no data.
        /// </summary>
        private double _observedFrameRate;

        private readonly Thread _monThread;
        /// <summary>
        /// Volatile so that the monitor thread sees the stop request made by Dispose.
        /// </summary>
        private volatile bool _runThread;
        private readonly ParamsLimits _limits;

        /// <summary>
        /// Written by the FrameReady callback and read by the monitor thread, hence the concurrent
        /// queue.
        /// </summary>
        private readonly ConcurrentQueue<DateTime> _frameTimes = new ConcurrentQueue<DateTime>();

        private DateTime _lastFrameTime = DateTime.MinValue;
        private DateTime _lastUpdateTime;

        private readonly FrameSettings _settings = new FrameSettings();

        /// <summary>
        /// Serializes settings writes between the monitor thread and changes made from property
        /// controls.
        /// </summary>
        private readonly object _lock = new object();
        private readonly PixelClockFeature _pixClockFeature;
        private readonly HBFeature _hbFeature;

        public FrameSettingsController(MyBriroBexCamera camera)
        {
            // Pixel clock is fixed at 40 before the settings are read, so the first row time is
            // computed from that value.
            camera.SetPixClock(40);
            _settings.Initialize(camera);
            _camera = camera;
            _camera.FrameReady += FrameReady;

            _runThread = true;
            _monThread = new Thread(MonitorRate)
            {
                Name = "INove rate monitor thread",
                IsBackground = true
            };
            _monThread.IsBackground = true;

            _monThread.Start();

            _pixClockFeature = new PixelClockFeature(camera);
            _pixClockFeature.Changed += PixClockFeatureOnChanged;

            _hbFeature = new HBFeature(camera);
            _hbFeature.Changed += HbFeatureOnChanged;
            _hbFeature.AutoChanged += HbFeatureOnAutoChanged;

            _limits = new ParamsLimits(_pixClockFeature, _hbFeature);
        }

        private static void HbFeatureOnAutoChanged(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Manual Hb and pixel clock edits both go through SomethingChanged, which clears history
        /// and limits before writing.
        /// </summary>
        private void HbFeatureOnChanged(object sender, EventArgs eventArgs)
        {
            _settings.Hb = (ushort) _hbFeature.Value;
            SomethingChanged();
        }

        private void PixClockFeatureOnChanged(object sender, EventArgs eventArgs)
        {
            _settings.PixClock = (ushort)_pixClockFeature.Value;
            SomethingChanged();
        }

        public IIntFeature PixClockFeature => _pixClockFeature;

        private void MonitorRate()
        {
            while (_runThread)
            {
                CheckFrameRate();

                Thread.Sleep(250);
            }
        }
        
        /// <summary>
        /// Skips the check within five expected frame times of the last update; for example, at 20
        /// fps that is 0.25 s.
        /// </summary>
        private void CheckFrameRate()
        {
            // For the first 5 expected frame intervals after a change, we have no opinion on whether frames are being dropped.
            if ((DateTime.UtcNow - _lastUpdateTime).TotalSeconds < ExpectedFrameTime*5)
                return;

            // Very low frame rates are very hard to compute as we get individual trickles of frames at long intervals.
            if (ExposureMs > 200 && _observedFrameRate > 0)
                return;

            if (_frameTimes.Count > 5)
            {
                CalculateFrameRates();
            }

            // Measurement continues in manual mode, but Hb is adjusted only while auto is on.
            if (!_hbFeature.Auto)
                return;

            // Dropping frames raises Hb through DecreaseRate. A rate within 1 fps of expectation
            // lowers Hb through IncreaseRate.
            if (DroppingTooManyFrames())
            {
                // reduce needed data bandwidth. Do this without stopping frame processing
                lock (_lock)
                {
                    DecreaseCameraSpeed();
                }
            }
            else if (NotDroppingAnyFrames())
            {
                lock (_lock)
                {
                    IncreaseCameraSpeed();
                }
            }
        }

        /// <summary>
        /// With more than five samples, a shortfall over 4 fps counts as dropping, for example
        /// expected 30 and observed 25. With fewer samples, a gap of more than ten frame times
        /// since the last frame also counts.
        /// </summary>
        private bool DroppingTooManyFrames()
        {
            if (_frameTimes.Count > 5)
            {
                if (_expectedFrameRate - _observedFrameRate > 4)
                    return true;
            }
            else
            {
                // We don't have any observed frame rate yet, look to see whether the last frame
                // we saw was more than 10 frame intervals ago (suggests we're dropping frames)
                if ((DateTime.UtcNow - _lastFrameTime).TotalSeconds > ExpectedFrameTime * 10)
                    return true;
            }

            return false;
        }

        protected double ExpectedFrameTime => 1.0 / _expectedFrameRate;

        /// <summary>
        /// Requires a measured rate and a shortfall under 1 fps; an observed rate above the
        /// expected one also qualifies.
        /// </summary>
        private bool NotDroppingAnyFrames()
        {
            if (_observedFrameRate == 0)
                return false;
            if (_frameTimes.Count > 5)
            {
                if (_expectedFrameRate - _observedFrameRate < 1)
                    return true;
            }

            return false;
        }

        private void IncreaseCameraSpeed()
        {
            _settings.IncreaseRate(_limits, _observedFrameRate, _camera.GetFrameSpeed());
            
            ApplySettings();
        }

        /// <summary>
        /// Resets timing and history only when a value actually changed on the device, so the next
        /// check waits for fresh frames.
        /// </summary>
        private void ApplySettings()
        {
            if (_settings.Apply(_camera))
            {
                _expectedFrameRate = _settings.ExpectedFrameRate;
                _lastUpdateTime = DateTime.UtcNow;
                ClearFrameTimes();
                _observedFrameRate = 0;
            }

            return;
        }

        private void DecreaseCameraSpeed()
        {
            _settings.DecreaseRate(_limits, _observedFrameRate, _camera.GetFrameSpeed());
            ApplySettings();
        }

        /// <summary>
        /// Keeps the 20 latest timestamps; once more than five are held, each frame refreshes the
        /// observed rate.
        /// </summary>
        private void FrameReady(object sender, FrameReadyEventArgs frameReadyEventArgs)
        {
            _lastFrameTime = DateTime.UtcNow;
            _frameTimes.Enqueue(_lastFrameTime);
            if (_frameTimes.Count > 20)
            {
                _frameTimes.TryDequeue(out var _);
            }

            if (_frameTimes.Count > 5)
            {
                CalculateFrameRates();
            }
        }

        /// <summary>
        /// Rate is the sample count minus one, divided by the time since the oldest sample. For
        /// example, 11 samples with the oldest 0.5 s ago give 20 fps. The array copy gives a
        /// snapshot while the callback keeps enqueueing.
        /// </summary>
        private void CalculateFrameRates()
        {
            var times = _frameTimes.ToArray().ToList();
            if (times.Count <= 5)
                return;
            var firstTime = times.First();
            _observedFrameRate = (times.Count - 1) * 1.0 / (DateTime.UtcNow - firstTime).TotalSeconds;
        }

        /// <summary>
        /// IFeatureBase value for controlling the exposure
        /// </summary>
        public int ExposureMs
        {
            get => _exposure;
            set
            {
                _exposure = value;
                SomethingChanged();
            }
        }
        
        public IBoolSwitch HbAutoSwitch => _hbFeature;
        public IIntFeature HbFeature => _hbFeature;

        /// <summary>
        /// Learned Hb limits and the best rate are discarded because they were gathered under
        /// different settings.
        /// </summary>
        private void SomethingChanged()
        {
            ClearFrameTimes();
            _observedFrameRate = 0;
            _settings.ResetLimits();
            
            UpdateSettings();
        }

        private void ClearFrameTimes()
        {
            while (!_frameTimes.IsEmpty)
            {
                _frameTimes.TryDequeue(out _);
            }
        }

        /// <summary>
        /// Reads frame speed from the device, so it must already be set. Unlike ApplySettings, the
        /// expected rate and update time are refreshed whether or not anything changed.
        /// </summary>
        private void UpdateSettings()
        {
            lock (_lock)
            {
                _settings.CalculateNewSettings(_exposure, _limits, _camera.GetFrameSpeed());
                _settings.Apply(_camera);
                _expectedFrameRate = _settings.ExpectedFrameRate;
                _lastUpdateTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The join can wait up to one 250 ms sleep of the monitor loop.
        /// </summary>
        public void Dispose()
        {
            _runThread = false;
            _monThread.Join();
        }

        /// <summary>
        /// The proxy calls this once resolution, data width and frame speed are configured.
        /// </summary>
        public void SetValues()
        {
            UpdateSettings();
        }
    }
}
