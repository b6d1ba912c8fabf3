/*
 * Presents a Basler camera through the CameraProxyBase contract by pairing a ProxyImageProvider,
 * which opens the device and delivers frames, with property controls built from a FeatureFactory
 * over that provider. The constructor opens the device and widens property ranges. GetControlsImpl
 * must run before capture starts, because it stores the preview control and creates the colour
 * space and hybrid exposure controls that SetupGrabThread, GrabFrame and Dispose rely on. During
 * capture the base class calls SetupGrabThread once, then GrabFrame repeatedly, then
 * TearDownGrabThrad.
 */
using System;
using System.Collections.Generic;
using static PylonC.NETSupportLibrary.DeviceEnumerator;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Cameras.Basler.PropertyControls;
using static RenreVia.Cameras.Basler.FeatureControl.EnumFeatureIds;
using static RenreVia.Cameras.Basler.FeatureControl.IntFeatureIds;
using static RenreVia.Cameras.Basler.FeatureControl.FloatFeatureIds;
using System.Threading;
using RenreVia.Base.FileWriters;
using static RenreVia.Base.ControlNames;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// Camera proxy whose state lives in its ImageProvider and in the controls it builds.
    /// </summary>
    internal class BaslerCameraProxy : CameraProxyBase
    {
        /// <summary>
        /// Static, so one list is shared by every instance; each BuildProcControls call replaces
        /// it, and the static auto white balance handler reads it.
        /// </summary>
        private static List<WhiteBalancePropertyControl> _whiteBalanceControls;
        /// <summary>
        /// Created in BuildFormatControls and handed to the provider when capture starts.
        /// </summary>
        private ColourSpaceControlPropertyControl _colourSpaceControl;
        private IPreviewControl _previewControl;
        /// <summary>
        /// Created in BuildExposureControl, installed as the provider's ManualFrameControl, and
        /// disposed with this proxy.
        /// </summary>
        private HybridExposureControl _hybridExposureControl;
        public BaslerCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            ImageProvider = new ProxyImageProvider();
            Device d = (Device)dtd.DeviceTag;
            try
            {
                // A device whose index is uint.MaxValue is not opened, but range unlocking is
                // still attempted.
                if (d.Index != uint.MaxValue)
                {
                    ImageProvider.Open(d.Index);
                }

                UnlockPropertyRanges();
            }
            catch (Exception e)
            {
                // Any failure while opening or unlocking is logged instead of thrown, so
                // construction still completes.
                Logger.Error(e, "Opening Basler Cameras", null, true);
            }
        }

        private void UnlockPropertyRanges()
        {
            // Builds a feature factory from the provider that was just opened and runs the range
            // unlocker over its features.
            var ru = new RangeUnlocker(ImageProvider.BuildFeatureFactory());
            ru.Execute();
        }

        public ProxyImageProvider ImageProvider { get; set; }

        protected override void Dispose(bool disposing)
        {
            // Null-conditional because the exposure control exists only after the controls have
            // been built.
            _hybridExposureControl?.Dispose();
            ImageProvider.Close();
            base.Dispose(disposing);
        }

        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            // Stored first because every Build method passes it to the controls it creates.
            _previewControl = previewControl;
            try
            {
                var ff = ImageProvider.BuildFeatureFactory();
                var maps = new ControlMap();
                // Each builder yields one category. The format builder sets _colourSpaceControl
                // and the camera builder sets _hybridExposureControl.
                maps.Add(CategoryNames.CaptureFormatAndArea, BuildFormatControls(ff));
                maps.Add(CategoryNames.CameraControls, BuildCameraControls(ff));
                maps.Add(CategoryNames.ProcessingControls, BuildProcControls(ff));
                return maps;
            }
            catch (Exception)
            {
                throw;
            }
        }



        private static List<IBasePropertyControl> BuildProcControls(FeatureFactory ff)
        {
            var controls = new List<IBasePropertyControl>();

            // White balance controls are created only when the selector exists and the raw ratio
            // is available, implemented, readable and writable; otherwise the shared list is
            // emptied.
            var brs = ff.BuildEnumFeature(Dummy, BalanceRatioSelector);
            var brr = ff.BuildIntFeature(Dummy, BalanceRatioRaw, IntFeatureIds.None);
            if (brs != null && brr != null && brr.IsAvailable && brr.IsImplemented && brr.IsReadable && brr.IsWritable)
            {
                // All three controls share one raw ratio feature and differ only in the selector
                // value they use.
                var wbr = new WhiteBalancePropertyControl(ControlNames.WBRed, brr, brs, "Red");
                var wbg = new WhiteBalancePropertyControl(ControlNames.WBGreen, brr, brs, "Green");
                var wbb = new WhiteBalancePropertyControl(ControlNames.WBBlue, brr, brs, "Blue");
                // Controls are listed as blue, green, red, while the shared list keeps red, green,
                // blue.
                controls.Add(wbb);
                controls.Add(wbg);
                controls.Add(wbr);
                _whiteBalanceControls = new List<WhiteBalancePropertyControl>(){wbr, wbg, wbb};
            }
            else
            {
                _whiteBalanceControls = new List<WhiteBalancePropertyControl>();
            }

            var bwa = ff.BuildEnumFeature(AutoWhiteBalance, BalanceWhiteAuto);
            if (bwa != null)
            {
                var autoWB = new OnceEnumerationCommandProperty(AutoWhiteBalance, bwa);
                controls.Add(autoWB);
                // After a one-shot auto white balance, the handler re-announces the ratio values.
                autoWB.Executed += autoWB_Executed;
            }

            return controls;
        }

        static void autoWB_Executed(object sender, EventArgs e)
        {
            foreach (var wbctl in _whiteBalanceControls)
            {
                // Passes the current value as both old and new, so listeners receive a change
                // event even though no setter ran.
                wbctl.SendChangedEvent(new CameraPropertyChangedEventArgs(wbctl.Value, wbctl.Value));
            }
        }

        private List<IBasePropertyControl> BuildFormatControls(FeatureFactory ff)
        {
            var controls = new List<IBasePropertyControl>();

            // The chooser starts at the format from GetPreferredOutputFormat, which is "ser"
            // unless a subclass overrides it.
            var fmt = new OutputFormatChooser(GetPreferredOutputFormat());

            controls.Add(fmt);
            // Pan and tilt drive the OffsetX and OffsetY features and are reset to 0 each time the
            // controls are built.
            var x = new IntPropertyControl(
                ff.BuildIntFeature(Pan, OffsetX,
                                   IntFeatureIds.None), null, _previewControl)
            { Id = CommonPropertyIDs.Pan};
            var y = new IntPropertyControl(
                ff.BuildIntFeature(Tilt, OffsetY, IntFeatureIds.None),
                null, _previewControl)
            { Id = CommonPropertyIDs.Tilt };
            x.Value = 0;
            y.Value = 0;
            controls.Add(x);
            controls.Add(y);

            // The frame rate feature is looked up under two alternative IDs and is offered only
            // when it and the enable switch both exist. The resulting frame rate feature is passed
            // alongside.
            var af = ff.BuildFloatFeature(Fps, AcquisitionFrameRateAbs, AcquisitionFrameRate);
            var ae = ff.BuildBoolFeature(Dummy, BoolFeatureIds.AcquisitionFrameRateEnable);
            if (ae != null && af != null)
            {
                controls.Add(new FrameRatePropertyControl(af, new BoolPropertySwitch(ae, true), ff.BuildFloatFeature(ActualFrameRate, ResultingFrameRateAbs, FloatFeatureIds.ResultingFrameRate), _previewControl));
            }

            // The resolution control gets width and height plus the same offset features that pan
            // and tilt use.
            var fs = new ResolutionPropertyControl(
                ff.BuildIntFeature(Dummy, Width, IntFeatureIds.None),
                ff.BuildIntFeature(Dummy, Height, IntFeatureIds.None),
                ff.BuildIntFeature(Dummy, OffsetX, IntFeatureIds.None),
                ff.BuildIntFeature(Dummy, OffsetY, IntFeatureIds.None),
                _previewControl);
            controls.Add(fs);

            // Kept in a field so SetupGrabThread can pass it to the provider.
            _colourSpaceControl = new ColourSpaceControlPropertyControl(ff.BuildEnumFeature(ControlNames.ColourSpace, PixelFormat), _previewControl);
            controls.Add(_colourSpaceControl);

            return controls;
        }

        protected virtual string GetPreferredOutputFormat()
        {
            return "ser";
        }

        private List<IBasePropertyControl> BuildCameraControls(FeatureFactory ff)
        {
            // Each of these may resolve to an integer or a float feature, and BuildPropertyControl
            // picks the matching control type.
            var blackLevel = ff.BuildIntOrFloatFeature(ControlNames.BlackLevel, BlackLevelRaw, FloatFeatureIds.BlackLevel);
            var gain = ff.BuildIntOrFloatFeature(ControlNames.Gain, GainRaw, FloatFeatureIds.Gain);

            var digitalGain = ff.BuildIntFeature(DigitalGain, DigitalShift, IntFeatureIds.None);
            var controls = new List<IBasePropertyControl>();
            if (digitalGain != null)
            {
                controls.Add(new IntPropertyControl(digitalGain, null, _previewControl));
            }

            if (gain != null)
            {
                // The automatic gain switch is driven by the GainAuto enumeration.
                var autoGain = new BoolSwitchFromEnumFeature(ff.BuildEnumFeature(Dummy, GainAuto));
                controls.Add(BuildPropertyControl(gain, autoGain, CommonPropertyIDs.Gain));
            }
            if (blackLevel != null)
            {
                controls.Add(BuildPropertyControl(blackLevel, null));
            }
            // The gamma control is always added. Its enable switch is attached only if GammaEnable
            // exists.
            var ge = ff.BuildBoolFeature(Dummy, BoolFeatureIds.GammaEnable);
            controls.Add(new DoublePropertyControl(
                            ff.BuildFloatFeature(ControlNames.Gamma, FloatFeatureIds.Gamma,
                                                 FloatFeatureIds.None), ge != null ? new BoolPropertySwitch(ge, true) : null, _previewControl));

            controls.Add(BuildExposureControl(ff));
            return controls;
        }

        /// <summary>
        /// Dispatches on the runtime feature type; anything other than IntFeature or FloatFeature
        /// raises ArgumentException.
        /// </summary>
        private IValuePropertyControl BuildPropertyControl(FeatureBase mainFeature, BoolSwitchFromEnumFeature autoSwitch, CommonPropertyIDs propertyID = CommonPropertyIDs.Other)
        {
            if (mainFeature is IntFeature mainIntFeature)
            {
                return new IntPropertyControl(mainIntFeature, autoSwitch, _previewControl) { Id = propertyID};
            }
            if (mainFeature is FloatFeature mainDoubleFeature)
            {
                return new DoublePropertyControl(mainDoubleFeature, autoSwitch, _previewControl) { Id = propertyID };
            }
            throw new ArgumentException("Bad feature", "mainFeature");
        }

        internal virtual IDoublePropertyControl BuildExposureControl(FeatureFactory ff)
        {
            // Puts the device in normal exposure mode before the hybrid control is created.
            var setup = new LXExposureSetup(ff.GetDeviceHandle());
            setup.EnterNormalMode();

            _hybridExposureControl = new HybridExposureControl(ff, _previewControl);
            // The provider uses the same hybrid control for manual frame handling, which ties
            // exposure to frame delivery.
            ImageProvider.ManualFrameControl = _hybridExposureControl;
            // Raw exposure values are read as microseconds.
            return new ExposureDoublePropertyControl(_hybridExposureControl, RawExposureValueType.MicroSeconds, 0.001);
        }



        protected override void TearDownGrabThrad()
        {
            // Stops acquisition, then lets the provider run its end-of-capture handling.
            ImageProvider.Stop();
            ImageProvider.OnStopCapture();
        }

        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            BufferFrame frame;
            // Polls without blocking; WaitOne(0) only checks the stop event, so the loop spins
            // until a frame arrives or the stop is signalled.
            do
            {
                frame = ImageProvider.GetLatestFrame();
            } while (!_stopEvent.WaitOne(0) && frame == null);
            
            // A null result means the stop was signalled before any frame arrived.
            if (frame == null)
            {
                return null;
            }

            // Each returned frame is stamped with the current UTC time and the exposure reported
            // by the base class's exposure control.
            frame.Info.EndTimeStamp = HighResolutionDateTime.UtcNow;
            double exp = _exposureControl.ExposureMs;
            frame.Info.ExposureMs = exp;

            return frame;
        }

        protected override void SetupGrabThread()
        {
            var s = _resolutionControl.GetSize();
            var cs = _colourControl.ColourSpaceId;
            // The provider is started before it receives the colour space control and the current
            // resolution size.
            ImageProvider.Start();
            ImageProvider.OnStartCapture(_colourSpaceControl, _resolutionControl.GetSize());
        }
    }
}
