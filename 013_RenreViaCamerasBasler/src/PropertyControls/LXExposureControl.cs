/*
 * Runs long exposures in software by holding a boolean trigger signal high for the exposure time
 * on a background thread. The loop starts a frame only while frame running is enabled and reads
 * the exposure from the locked value at the start of each frame. It drops the signal early when
 * frames are stopped. Changing Value restarts frame generation so the new time applies to the next
 * frame, and GetFrameProgress reports how far the current frame has run. Dispose ends the loop and
 * waits for it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Cameras.Basler.SupportLib;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class LXExposureControl : IFrameControl, IDoubleExposureProperty
    {
        /// <summary>
        /// Guards _value, which is written by callers of Value and read by the exposure loop
        /// thread.
        /// </summary>
        private readonly object _lockObj = new object();

        private readonly LXExposureSetup _lxExposureSetup;

        private readonly BoolFeature _ExposureSignal;
        private readonly Thread _exposureThread;
        /// <summary>
        /// Set by StartFrames and StopFrames; the loop checks it before starting a frame and about
        /// every millisecond during one.
        /// </summary>
        private volatile bool _bRunFrames;

        /// <summary>
        /// Exposure of the current frame in milliseconds; it stays zero until the first frame
        /// starts.
        /// </summary>
        private double _currentExposure;
        /// <summary>
        /// Holds DateTime.MaxValue between frames, which GetFrameProgress treats as no frame
        /// running.
        /// </summary>
        private DateTime _dtExposureStart;
        private volatile bool _runThread;

        private double _value;

        public LXExposureControl(LXExposureSetup lxExposureSetup)
        {
            _lxExposureSetup = lxExposureSetup;
            _ExposureSignal = _lxExposureSetup.GetTriggerSignal();
            _runThread = true;

            _exposureThread = new Thread(ExposureLoop) {IsBackground = true, Name = "Basler LX Exposure Loop"};
            _exposureThread.Start();
            // The thread is already running at this point, but it starts no frame until
            // StartFrames is called, because _bRunFrames starts false.
            _value = Default;
        }

        public bool Logarithmic => true;

        public double DisplayScaling => 1;

        public bool ManualAvailable => true;

        public bool AutoAvailable => false;

        public bool Automatic
        {
            get => false;
            set
            {
                // Automatic mode is not supported: setting it only raises AutoChanged, and the
                // getter stays false.
                AutoChanged?.Invoke(this, null);
            }
        }

        public double Minimum => 0.3;

        public double Maximum => 300; //Seconds

        public double Default => 1;

        public double Value
        {
            get
            {
                lock (_lockObj)
                {
                    return _value;
                }
            }
            set
            {
                // An equal value returns early, with no event and no frame restart.
                if (value == _value)
                    return;

                var ev = new CameraPropertyChangedEventArgs(_value, value);

                lock (_lockObj)
                {
                    _value = value;
                }

                // In LX20 the bulk mode acquisition will sample the exposure time on trigger
                // This means that earlier frames can be generated with our exposure value and
                // We need to restart frame generation and wait for the changes to take hold
                StartNewFrameNow();

                Changed?.Invoke(this, ev);
            }
        }

        public string ToolTip => "{0:F2} s".Subst(_value);

        public string ValueText => Value.GetValueText();

        public double? TryParse(string text)
        {
            return text.ParseDouble();
        }

        public PropertyName Name => ControlNames.Exposure;

        public CommonPropertyIDs Id => CommonPropertyIDs.Exposure;

        public void Initialize()
        {
        }

        public void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue<double>(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue<double>(this, value);
        }

        public void Refresh()
        {
        }

        public void ApplyValue()
        {
        }

        public bool StopPreviewWhenChanging => false;

        public bool Available { get; } = true;

        public bool IsFromCamera { get; set; }

        public string BlocksProfileSaving() => null;

        public void Dispose()
        {
            _runThread = false;
            // Join returns once the loop sees _runThread false. A frame in progress runs to its
            // end first unless frames are also stopped, because the inner wait checks only
            // _bRunFrames.
            _exposureThread.Join();
        }

        public double GetExposureMS()
        {
            lock (_lockObj)
            {
                // Value is stored in seconds, so 2.5 s gives 2500 ms.
                return _value * 1000;
            }
        }

        public FrameProgress GetFrameProgress()
        {
            // Returns null before the first frame and between frames, because the loop resets the
            // start time to MaxValue after each frame.
            if (_currentExposure == 0)
                return null;

            if (_dtExposureStart == DateTime.MaxValue)
                return null;

            var elapsedSeconds = (DateTime.UtcNow - _dtExposureStart).TotalSeconds;

            // For example, a 2000 ms frame started 0.5 s ago reports 0.5 of 2.0 seconds; the
            // elapsed time can slightly exceed the exposure time because the loop polls about
            // every millisecond.
            return new FrameProgress
            {
                ExposureElapsedSeconds = elapsedSeconds,
                ExposureTimeSeconds = _currentExposure / 1000
            };
        }


        public void StopFrames()
        {
            _bRunFrames = false;
        }

        public void StartFrames()
        {
            _bRunFrames = true;
        }

        public void StartNewFrameNow()
        {
            StopFrames();
            // The 100 ms pause gives the inner wait, which polls about every millisecond, time to
            // see the stop and end the running frame before frames resume; the next frame then
            // reads the new exposure.
            Thread.Sleep(100);
            StartFrames();
        }

        // Manual is the only value supported
        public bool IsInManualMode()
        {
            return true;
        }

        /// <summary>
        /// Each pass raises the signal, waits out the exposure in 1 ms sleeps, drops the signal,
        /// then pauses 100 ms. For example, a 0.5 s exposure keeps the signal high for about 500 ms
        /// and then low for at least 100 ms.
        /// </summary>
        private void ExposureLoop()
        {
            while (_runThread)
            {
                if (_bRunFrames)
                {
                    _ExposureSignal.Value = true;
                    _dtExposureStart = DateTime.UtcNow;
                    // Read once per frame, so a value changed mid-frame applies only from the next
                    // frame.
                    _currentExposure = GetExposureMS();
                    var completeTime = _dtExposureStart.AddMilliseconds(_currentExposure);

                    while (DateTime.UtcNow < completeTime)
                    {
                        Thread.Sleep(1);

                        if (!_bRunFrames)
                        {
                            _ExposureSignal.Value = false;
                            break;
                        }
                    }

                    _ExposureSignal.Value = false;
                    _dtExposureStart = DateTime.MaxValue;
                }

                Thread.Sleep(100);
            }
        }

        // From IDoubleExposureProperty
        public double ExposureMs
        {
            // Converts seconds to milliseconds and back; the setter goes through Value, so it also
            // restarts frames and raises Changed.
            get => _value * 1000;
            set => Value = value / 1000;
        }

        public RawExposureValueType ExposureValueType => RawExposureValueType.Microseconds;

        public double ResolutionMs => 1;

        public event EventHandler<EventArgs> AutoChanged;

        public bool Enabled { get; } = true;

        public void SetEnabled(bool value)
        {
        }

        public bool DeviceIndependent => false;

        public int LoadOrder => 0;


        public string ValueAsString => Value.ToString();
        public event EventHandler<CameraPropertyChangedEventArgs> Changed;
    }
}
