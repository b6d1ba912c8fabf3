/*
 * Drives a Basler camera through an ImageProvider for the capture framework. SetupDevice opens the
 * device by index, records it as current and unlocks feature ranges. GetControls then builds three
 * control categories from a FeatureFactory and caches the resulting-frame-rate feature that
 * ActualFrameRate reads. OnDeviceClosed clears both the current device and that cached feature.
 * White balance controls are kept in a static list so the auto white balance command can refresh
 * them. The exposure control comes from the virtual BuildExposureControl, and subclasses also
 * override the preferred output format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PylonC.NET;
using PylonC.NETSupportLibrary;
using static PylonC.NETSupportLibrary.DeviceEnumerator;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Cameras.Basler.PropertyControls;

namespace RenreVia.Cameras.Basler
{
    public class CaptureProvider : CaptureProviderBase<ImageProvider>
    {
        #region Private Fields
        /// <summary>
        /// Static, so it is shared by every instance. Each BuildProcControls call replaces it, and
        /// autoWB_Executed reads whatever the most recent build left here.
        /// </summary>
        private static List<WhiteBalancePropertyControl> _whiteBalanceControls;
        /// <summary>
        /// Set in SetupDevice and cleared in OnDeviceClosed; HasDevice, DeviceName and
        /// IsSelectedDevice all depend on whether it is null.
        /// </summary>
        private Device _currentDevice;
        /// <summary>
        /// Built in GetControls and set to null when that fails or the device closes; while null,
        /// ActualFrameRate reports no value.
        /// </summary>
        private FloatFeature _actualFrameRate;
        private ColourSpaceControlPropertyControl _colourSpaceControl;

        #endregion

        protected override bool PersistCaptureControls => false;

        /// <summary>
        /// Every subscribed handler has an empty body, so per-device state is cleared in
        /// OnDeviceClosed and not through these events.
        /// </summary>
        protected override ImageProvider CreateImageProviderAndHookupEvents()
        {
            var imageProvider = new ImageProvider();
            imageProvider.DeviceClosedEvent += _imageProvider_DeviceClosedEvent;
            imageProvider.DeviceClosingEvent += _imageProvider_DeviceClosingEvent;
            imageProvider.DeviceOpenedEvent += _imageProvider_DeviceOpenedEvent;
            imageProvider.GrabErrorEvent += _imageProvider_GrabErrorEvent;
            return imageProvider;
        }

        #region Event handlers
        private void _imageProvider_GrabErrorEvent(object sender, ImageProvider.GrabErrorEventArgs args)
        {
            // nothing to do here as we'll pick up the error in runcapture
        }

        private void _imageProvider_DeviceOpenedEvent(object sender, EventArgs args)
        {
        }

        private void _imageProvider_DeviceClosingEvent(object sender, EventArgs args)
        {
        }

        private void _imageProvider_DeviceClosedEvent(object sender, EventArgs args)
        {
        }
        #endregion
        #region Event raising

        /// <summary>
        /// After this, HasDevice is false, DeviceName is empty and ActualFrameRate is null until
        /// the next SetupDevice and GetControls.
        /// </summary>
        protected override void OnDeviceClosed()
        {
            _currentDevice = null;
            _actualFrameRate = null;
        }

        public override IList<ToolStripItem> MakeMenuOptions()
        {
            return new List<ToolStripItem>();
        }
        #endregion
        #region Device Access

        protected override void SetupDevice(DeviceTagData dtd)
        {
            // The cast sits outside the try, so a tag that is not a Device throws to the caller
            // instead of going through ReportException.
            var dev = (Device) dtd.DeviceTag;
            try
            {
                // A device whose Index is uint.MaxValue is not opened, but it is still recorded as
                // current and its ranges are still unlocked.
                if (dev.Index != uint.MaxValue)
                    // create a new device
                    ImageProvider.Open(dev.Index);

                _currentDevice = dev;
                UnlockPropertyRanges();
            }
            catch (Exception ex)
            {
                // If Open throws, _currentDevice keeps its earlier value; if the range unlock
                // throws, the new device has already been recorded.
                ReportException(ex, ImageProvider.GetLastErrorMessage());
            }
        }

        /// <summary>
        /// A match needs both devices, the same provider description, and equal index and name. For
        /// example, a camera selected here does not match its LX-mode listing, because the
        /// descriptions differ.
        /// </summary>
        public override bool IsSelectedDevice(DeviceTagData dtd)
        {
            var dev = dtd.DeviceTag as Device;
            if (dev == null || _currentDevice == null)
                return false;
            if (dtd.DeviceEnumerator.ProviderDescription != ProviderDescription)
                return false;
            return dev.Index == _currentDevice.Index &&
                   dev.Name == _currentDevice.Name;
        }

        public override bool HasDevice()
        {
            return _currentDevice != null;
        }

        #endregion
        #region Properties

        public override string DeviceName => _currentDevice == null ? "" : _currentDevice.Name;

        public override string DeviceInfo => null;

        public override IFrameProcessor FrameProcessor { get; set; }

        public override System.Drawing.Imaging.PixelFormat GetTransformPixelFormat()
        {
            return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
        }

        /// <summary>
        /// A value is returned only when the cached feature is implemented, available and readable,
        /// and null otherwise, for example before GetControls or after the device closes.
        /// </summary>
        protected override double? ActualFrameRate
        {
            get
            {
                if (_actualFrameRate != null && _actualFrameRate.IsImplemented && _actualFrameRate.IsAvailable && _actualFrameRate.IsReadable) 
                    return _actualFrameRate.Value;

                return null;
            }
        }

        public override string ProviderDescription => ProviderDescriptions.Basler;

        /// <summary>
        /// ExternalTrigger, StatusUpdate and Discontinuous report true; SensorRanges and every
        /// other capability report false.
        /// </summary>
        public override bool GetCapability(DeviceCapability capability)
        {
            switch (capability)
            {
                case DeviceCapability.ExternalTrigger:
                    return true;
                case DeviceCapability.SensorRanges:
                    return false;
                case DeviceCapability.StatusUpdate:
                    return true;
                case DeviceCapability.Discontinuous:
                    return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Builds its own feature factory from the currently open device; SetupDevice calls it
        /// right after recording the device.
        /// </summary>
        private void UnlockPropertyRanges()
        {
            var unlocker = new RangeUnlocker(ImageProvider.BuildFeatureFactory());
            unlocker.Execute();
        }

        /// <summary>
        /// Builds the categories in order: format, camera, then processing. The frame rate feature
        /// is cached last. On any exception it is reset to null and the exception rethrown, so
        /// ActualFrameRate never reads a feature from a failed build.
        /// </summary>
        protected override ControlMap GetControls()
        {
            try
            {
                var factory = ImageProvider.BuildFeatureFactory();
                var controlMap = new ControlMap();

                controlMap.Add(CategoryNames.CaptureFormatAndArea, BuildFormatControls(factory));

                controlMap.Add(CategoryNames.CameraControls, BuildCameraControls(factory));

                controlMap.Add(CategoryNames.ProcessingControls, BuildProcControls(factory));

                // This is a separate instance from the actual-frame-rate feature that
                // BuildFormatControls passes to the frame rate control.
                _actualFrameRate = factory.BuildFloatFeature(ControlNames.ActualFrameRate, FloatFeatureIds.ResultingFrameRateAbs,FloatFeatureIds.ResultingFrameRate);

                return controlMap;
            }
            catch (Exception)
            {
                _actualFrameRate = null;
                throw;
            }
        }

        /// <summary>
        /// Red, green and blue share one raw balance feature and the BalanceRatioSelector, each
        /// control using its own selector name. They are added to the result in blue, green, red
        /// order but stored red, green, blue. If either feature is missing or the value is not
        /// fully accessible, the static list is emptied so the auto handler does nothing.
        /// </summary>
        private static List<IBasePropertyControl> BuildProcControls(FeatureFactory ff)
        {
            var res = new List<IBasePropertyControl>();
            var wbSel = ff.BuildEnumFeature(ControlNames.Dummy, EnumFeatureIds.BalanceRatioSelector);
            var wbValue = ff.BuildIntFeature(ControlNames.Dummy, IntFeatureIds.BalanceRatioRaw);
            if (wbSel != null && wbValue != null && wbValue.IsAvailable && wbValue.IsImplemented && wbValue.IsReadable && wbValue.IsWritable)
            {
                var wbr = new WhiteBalancePropertyControl(ControlNames.WBRed, wbValue, wbSel, "Red");
                var wbg = new WhiteBalancePropertyControl(ControlNames.WBGreen, wbValue, wbSel, "Green");
                var wbb = new WhiteBalancePropertyControl(ControlNames.WBBlue, wbValue, wbSel, "Blue");

                res.Add(wbb);
                res.Add(wbg);
                res.Add(wbr);

                _whiteBalanceControls = new List<WhiteBalancePropertyControl> { wbr, wbg, wbb };
            }
            else
                _whiteBalanceControls = new List<WhiteBalancePropertyControl>();

            // The auto white balance command is offered only when BalanceWhiteAuto exists, and it
            // is wired to refresh the stored balance controls after it runs.
            var awbSel = ff.BuildEnumFeature(ControlNames.AutoWhiteBalance, EnumFeatureIds.BalanceWhiteAuto);
            if (awbSel != null)
            {
                var autoWb = new OnceEnumerationCommandProperty(ControlNames.AutoWhiteBalance, awbSel);
                res.Add(autoWb);
                autoWb.Executed += autoWB_Executed;
            }

            return res;
        }

        /// <summary>
        /// Raises a changed event on each stored balance control, passing its current Value as both
        /// the old and the new value.
        /// </summary>
        private static void autoWB_Executed(object sender, EventArgs e)
        {
            foreach (var ctl in _whiteBalanceControls)
                ctl.SendChangedEvent(new CameraPropertyChangedEventArgs(ctl.Value, ctl.Value));
        }

        #region Control Building

        /// <summary>
        /// Output format chooser seeded from GetPreferredOutputFormat ("ser" here, "fits" in
        /// LxProvider), pan and tilt offsets, frame counter, frame rate, resolution and colour
        /// space, in that order.
        /// </summary>
        private List<IBasePropertyControl> BuildFormatControls(FeatureFactory ff)
        {
            var controls = new List<IBasePropertyControl>();
            var outputFormatChooser = new OutputFormatChooser(GetPreferredOutputFormat());
            controls.Add(outputFormatChooser);

            var panControl = new IntPropertyControl(ff.BuildIntFeature(ControlNames.Pan, IntFeatureIds.OffsetX), null, this) { Id = CommonPropertyIDs.OffsetX };
            var tiltControl = new IntPropertyControl(ff.BuildIntFeature(ControlNames.Tilt, IntFeatureIds.OffsetY), null, this) { Id = CommonPropertyIDs.OffsetY };

            // ensure we are not off centre
            panControl.Value = 0;
            tiltControl.Value = 0;

            // The zeroing runs on every GetControls call, before the resolution control is built
            // over the same OffsetX and OffsetY features.
            controls.Add(panControl);
            controls.Add(tiltControl);

            controls.Add(new IntPropertyControl(ff.BuildIntFeature(ControlNames.FrameCounter, IntFeatureIds.FrameCounter), null, this) { Id = CommonPropertyIDs.FrameCounter });

            var fpsControl = ff.BuildFloatFeature(ControlNames.Fps, FloatFeatureIds.AcquisitionFrameRateAbs, FloatFeatureIds.AcquisitionFrameRate);
            var fpsSwitch = ff.BuildBoolFeature(ControlNames.Dummy, BoolFeatureIds.AcquisitionFrameRateEnable);
            // The frame rate control is added only when both the rate feature and its enable
            // switch exist; otherwise no frame rate control is offered.
            if (fpsSwitch != null && fpsControl != null)
                controls.Add(new FrameRatePropertyControl(fpsControl, new BoolPropertySwitch(fpsSwitch, true), ff.BuildFloatFeature(ControlNames.ActualFrameRate, FloatFeatureIds.ResultingFrameRateAbs, FloatFeatureIds.ResultingFrameRate), this));

            var resControl = new ResolutionPropertyControl(ff.BuildIntFeature(ControlNames.Dummy, IntFeatureIds.Width), ff.BuildIntFeature(ControlNames.Dummy, IntFeatureIds.Height),
                ff.BuildIntFeature(ControlNames.Dummy, IntFeatureIds.OffsetX), ff.BuildIntFeature(ControlNames.Dummy, IntFeatureIds.OffsetY), this);
            resControl.Changed += rpc_Changed;
            controls.Add(resControl);

            // Colour control method
            _colourSpaceControl = new ColourSpaceControlPropertyControl(ff.BuildEnumFeature(ControlNames.ColourSpace, EnumFeatureIds.PixelFormat), this);
            controls.Add(_colourSpaceControl);

            return controls;
        }

        /// <summary>
        /// Black level and gain may each be an int or a float feature, while digital gain is int
        /// only. Those three are added only when built, while gamma and exposure are always added.
        /// The resulting order is digital gain, gain, black level, gamma, exposure.
        /// </summary>
        private List<IBasePropertyControl> BuildCameraControls(FeatureFactory ff)
        {
            var blackLevelControl = ff.BuildIntOrFloatFeature(ControlNames.BlackLevel, IntFeatureIds.BlackLevelRaw, FloatFeatureIds.BlackLevel);
            var gainControl = ff.BuildIntOrFloatFeature(ControlNames.Gain, IntFeatureIds.GainRaw, FloatFeatureIds.Gain);
            var digitalGainControl = ff.BuildIntFeature(ControlNames.DigitalGain, IntFeatureIds.DigitalShift);
            var controls = new List<IBasePropertyControl>();

            if (digitalGainControl != null)
                controls.Add(new IntPropertyControl(digitalGainControl, null, this));

            if (gainControl != null)
            {
                var autoGain = new BoolSwitchFromEnumFeature(ff.BuildEnumFeature(ControlNames.Dummy, EnumFeatureIds.GainAuto));
                // Gain gets the Gain property ID and an auto switch from GainAuto; black level
                // below gets no auto switch and the default Other ID.
                controls.Add(BuildPropertyControl(gainControl, autoGain, CommonPropertyIDs.Gain));
            }

            if (blackLevelControl != null)
                controls.Add(BuildPropertyControl(blackLevelControl, null));

            var gammaSwitch = ff.BuildBoolFeature(ControlNames.Dummy, BoolFeatureIds.GammaEnable);
            // Gamma gets an enable switch only when GammaEnable exists; otherwise it is passed
            // null.
            controls.Add(new DoublePropertyControl(ff.BuildFloatFeature(ControlNames.Gamma, FloatFeatureIds.Gamma), gammaSwitch != null ? new BoolPropertySwitch(gammaSwitch, true) : null, this));

            controls.Add(BuildExposureControl(ff));

            return controls;
        }

        /// <summary>
        /// Picks the control by runtime feature type: IntFeature gives IntPropertyControl,
        /// FloatFeature gives DoublePropertyControl, and any other type throws ArgumentException.
        /// </summary>
        private IValuePropertyControl BuildPropertyControl(FeatureBase mainFeature, BoolSwitchFromEnumFeature autoSwitch, CommonPropertyIDs propertyID = CommonPropertyIDs.Other)
        {
            if (mainFeature is IntFeature)
                return new IntPropertyControl((IIntFeature)mainFeature, autoSwitch, this) { Id = propertyID };
            if (mainFeature is FloatFeature)
                return new DoublePropertyControl((IDoubleFeature)mainFeature, autoSwitch, this) { Id = propertyID };
            throw new ArgumentException("Bad feature", nameof(mainFeature));
        }

        #endregion

        /// <summary>
        /// LxProvider overrides this to return "fits"; the value seeds the OutputFormatChooser in
        /// BuildFormatControls.
        /// </summary>
        protected virtual string GetPreferredOutputFormat()
        {
            return "ser";
        }

        /// <summary>
        /// Puts the camera back into timed exposure with TriggerMode off before building the
        /// control, so a camera left in LX mode is reset. Exposure auto comes from the ExposureAuto
        /// enum.
        /// </summary>
        internal virtual IDoublePropertyControl BuildExposureControl(FeatureFactory ff)
        {
            var es = new ExposureSetup(ff.GetDeviceHandle());
            es.EnterNormalMode();
            return new ExposureDoublePropertyControl(new DoublePropertyControl(
                ff.BuildFloatFeature(ControlNames.Exposure, FloatFeatureIds.ExposureTimeAbs, FloatFeatureIds.ExposureTime),
                new BoolSwitchFromEnumFeature(ff.BuildEnumFeature(ControlNames.Dummy, EnumFeatureIds.ExposureAuto)), this));
        }
    }
}
