/*
 * Joins a normal exposure feature and a long-exposure (LX) controller into one exposure control
 * whose value is in microseconds. Values up to the short feature's maximum go to the camera
 * feature. Larger values put the device into LX mode, start LX frames and pass the time in seconds
 * to the LX controller. While in LX mode, automatic reads as off and frame queries go to the LX
 * controller. Dispose puts the device back in normal mode before releasing the controller.
 */
using System;
using System.IO;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Cameras.Basler.SupportLib;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    /// <summary>
    /// Wraps an exposure feature such that it delegates to a long-frame capture
    /// if needed.
    /// </summary>
    internal class HybridExposureControl: IDoublePropertyControl, IFrameControl
    {
        private DoublePropertyControl _shortExposureImp;
        private LXExposureSetup _lxSetup;
        private LXExposureControl _longExposureImp;

        /// <summary>
        /// True while LX frames run; Value, GetExposureMS and FrameControl use it to pick the
        /// implementation.
        /// </summary>
        private bool _inLXMode;

        public HybridExposureControl(FeatureFactory ff, IPreviewControl previewControl)
        {
            var featureImp = ff.BuildFloatFeature(ControlNames.Exposure, FloatFeatureIds.ExposureTimeAbs, FloatFeatureIds.ExposureTime);
            var boolFeatureImp = new BoolSwitchFromEnumFeature(ff.BuildEnumFeature(ControlNames.Dummy, EnumFeatureIds.ExposureAuto));
            _shortExposureImp = new DoublePropertyControl(featureImp, boolFeatureImp, previewControl);
            _lxSetup = new LXExposureSetup(ff.GetDeviceHandle());
            // Without LX support the device is set to normal mode and _longExposureImp stays null,
            // so Maximum is the short maximum and Value always takes the short path.
            if (_lxSetup.CanDoLXMode())
            {
                _longExposureImp = new LXExposureControl(_lxSetup);
            }
            else
            {
                _lxSetup.EnterNormalMode();
            }
        }

        #region IPropertyControl implementation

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
            // Refreshes only in auto mode; in LX mode Automatic reads false, so nothing is
            // refreshed.
            if (Automatic)
            {
                _shortExposureImp.Refresh();
            }
        }

        public void ApplyValue()
        {
        }

        public bool StopPreviewWhenChanging => false;

        /// <summary>
        /// Converts microseconds to seconds: 2,500,000 gives "2.50s".
        /// </summary>
        public string ToolTip => $"{Value / 1e6:F2}s";

        public bool Enabled { get; private set; }

        public void SetEnabled(bool value)
        {
            Enabled = value;
        }

        public bool DeviceIndependent => false;

        public int LoadOrder => 0;

        public bool Available => true;

        public bool IsFromCamera { get; set; }

        public string BlocksProfileSaving() => null;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        #endregion

        #region IValuePropertyControl implementation

        public bool Logarithmic => true;

        public double DisplayScaling => 1;

        #endregion

        #region IValuePropertyControlT<double> implementation

        public bool ManualAvailable => true;

        public bool AutoAvailable => _shortExposureImp.AutoAvailable;

        public bool Automatic 
        {
            get => !_inLXMode && _shortExposureImp.Automatic;
            set
            {
                if (value != Automatic)
                {
                    // Turning auto on from LX mode first writes 100,000 µs. When that is within
                    // the short maximum, this leaves LX through the Value setter before auto is
                    // handed to the short feature.
                    if (value && _inLXMode)
                    {
                        var maxNonLXValue = 100000;
                        Value = maxNonLXValue;
                    }
                    _shortExposureImp.Automatic = value;
                    AutoChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> AutoChanged;

        public string ValueText { get; }
        public double Minimum => _shortExposureImp.Minimum;

        /// <summary>
        /// With LX the maximum is the LX maximum in seconds scaled to µs, so 60 s becomes
        /// 60,000,000.
        /// </summary>
        public double Maximum => _longExposureImp != null ? _longExposureImp.Maximum * 1000000 : _shortExposureImp.Maximum;

        public double Default => _shortExposureImp.Default;

        public double Value 
        { 
            get => _inLXMode ? _longExposureImp.Value * 1E+6 : _shortExposureImp.Value;
            set
            {
                // Writing the current value again neither switches mode nor raises Changed.
                var oldV = Value;
                if (value != oldV)
                {
                    // With a short maximum of 1,000,000 µs, writing 5,000,000 enters LX and sets
                    // 5.0 s. Writing 500,000 later stops LX frames, restores normal mode and sets
                    // the feature to 500,000.
                    if (value > _shortExposureImp.Maximum && _longExposureImp != null)
                    {
                        // Transition into LX mode
                        if (!_inLXMode)
                        {
                            // The device enters LX mode before frames start, once per transition;
                            // later LX writes only update the duration.
                            _lxSetup.EnterLXMode();
                            _longExposureImp.StartFrames();
                        }
                        _longExposureImp.Value = value / 1E6;
                        _inLXMode = true;
                    }
                    else
                    {
                        // Transition out of LX mode
                        if (_inLXMode)
                        {
                            // Frames stop before normal mode is restored, the reverse of the entry
                            // order.
                            _longExposureImp.StopFrames();
                            _lxSetup.EnterNormalMode();                    
                        }

                        _inLXMode = false;
                        _shortExposureImp.Value = value;
                    }
                    // The old value is the one read before any mode switch.
                    Changed?.Invoke(this, new CameraPropertyChangedEventArgs(oldV, value));
                }
            }
        }

        public double? TryParse(string text)
        {
            return text.ParseDouble();
        }

        #endregion

        #region ILXControllerControl implementation     

        public IFrameControl FrameControl => _inLXMode ? _longExposureImp : null;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_longExposureImp")]
        public void Dispose()
        {
            if (_inLXMode)
            {
                _longExposureImp.StopFrames();
                _lxSetup.EnterNormalMode();
                _inLXMode = false;
            }
            _longExposureImp?.Dispose();
            _longExposureImp = null;
        }

        #endregion

        #region IFrameControl implementation

        public double GetExposureMS()
        {
            // Both branches give milliseconds; the short value is in µs, so 250,000 gives 250 ms.
            return _inLXMode
                ? _longExposureImp.GetExposureMS() 
                : _shortExposureImp.Value / 1000.0;
        }

        public FrameProgress GetFrameProgress()
        {
            return _inLXMode ? _longExposureImp.GetFrameProgress() : null;
        }

        /// <summary>
        /// The Value setter starts and stops LX frames itself, so direct frame calls are rejected.
        /// </summary>
        public void StopFrames()
        {
            throw new NotSupportedException();
        }

        public void StartFrames()
        {
            throw new NotSupportedException();
        }

        public void StartNewFrameNow()
        {
            throw new NotSupportedException();
        }

        public bool IsInManualMode()
        {
            return _inLXMode && _longExposureImp.IsInManualMode();
        }
        
        public string ValueAsString => Value.ToString();

        #endregion
    }
}
