/*
 * Runs a Basler camera in LX mode: ExposureMode is set to TriggerWidth with Line1 selected,
 * instead of timed exposure. BuildExposureControl switches the camera through ExposureSetup and
 * installs an LXExposureControl as ImageProvider.ManualFrameControl. The preview, capture, status
 * and close overrides then drive that control around the base calls. ExposureSetup wraps five enum
 * features on a device handle and switches between the LX and normal settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PylonC.NET;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Cameras.Basler.PropertyControls;

namespace RenreVia.Cameras.Basler
{
    public class LxProvider : CaptureProvider
    {
        public override string ProviderDescription => ProviderDescriptions.BaslerLX;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        internal override IDoublePropertyControl BuildExposureControl(FeatureFactory ff)
        {
            var es = new ExposureSetup(ff.GetDeviceHandle());
            if (!es.CanDoLXMode())
                return null;
            es.EnterLXMode();
            var lxExpo = new LXExposureControl(ff.BuildBoolFeature(ControlNames.Dummy, BoolFeatureIds.LineInverter));
            ImageProvider.ManualFrameControl = lxExpo;
            return lxExpo;
        }


        /// <summary>
        /// Disposes and clears the manual frame control before the base close, so the overrides
        /// below do nothing until BuildExposureControl installs a new one.
        /// </summary>
        public override void CloseDevice()
        {
            if (ImageProvider.ManualFrameControl != null)
            {
                ImageProvider.ManualFrameControl.Dispose();
                ImageProvider.ManualFrameControl = null;
            }
            base.CloseDevice();
        }


        /// <summary>
        /// Clears TargetFrameRate from the base status and, when a manual frame control is
        /// installed, fills FrameProgress from it.
        /// </summary>
        public override DeviceStatus GetStatus(bool updateAll)
        {
            var res = base.GetStatus(updateAll);
            res.TargetFrameRate = null;
            if (ImageProvider != null && ImageProvider.ManualFrameControl != null)
                res.FrameProgress = ImageProvider.ManualFrameControl.GetFrameProgress();
            return res;
        }

        /// <summary>
        /// Frames stop before the base stops the preview; StartPreview reverses this order. Both
        /// calls are skipped when no control is installed.
        /// </summary>
        public override void StopPreview(string reason)
        {
            ImageProvider.ManualFrameControl?.StopFrames();
            base.StopPreview(reason);
        }

        public override void StartPreview()
        {
            base.StartPreview();
            ImageProvider.ManualFrameControl?.StartFrames();
        }

        /// <summary>
        /// After the base stops the capture, a new frame is started at once; RunCapture does the
        /// same before the base starts capturing.
        /// </summary>
        public override bool StopCapture()
        {
            var res = base.StopCapture();
            ImageProvider.ManualFrameControl?.StartNewFrameNow();
            return res;
        }

        public override bool RunCapture(int? frameCountLimit)
        {
            ImageProvider.ManualFrameControl?.StartNewFrameNow();
            return base.RunCapture(frameCountLimit);
        }


        protected override string GetPreferredOutputFormat()
        {
            return "fits";
        }
    }

    /// <summary>
    /// Its five features are bound to one device handle in the constructor. EnterLXMode and
    /// EnterNormalMode differ only in TriggerMode (On or Off) and ExposureMode (TriggerWidth or
    /// Timed).
    /// </summary>
    internal class ExposureSetup
    {
        private readonly EnumFeature _ExposureMode;
        private readonly EnumFeature _LineSelector;
        private readonly EnumFeature _TriggerSource;
        private readonly EnumFeature _trigerSelector;
        private readonly EnumFeature _triggerMode;

        public ExposureSetup(PYLON_DEVICE_HANDLE hDev)
        {
            _trigerSelector = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.TriggerSelector);
            _triggerMode = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.TriggerMode);
            _TriggerSource = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.TriggerSource);
            _ExposureMode = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.ExposureMode);
            _LineSelector = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.LineSelector);
        }

        /// <summary>
        /// All five features must be available, implemented and writable; readability is not
        /// checked.
        /// </summary>
        public bool CanDoLXMode()
        {
            return IsChangeable(_trigerSelector) &&
                   IsChangeable(_triggerMode) &&
                   IsChangeable(_TriggerSource) &&
                   IsChangeable(_ExposureMode) &&
                   IsChangeable(_LineSelector);
        }

        public void EnterLXMode()
        {
            // USB cameras don't have 'FrameStart' - these control trigger stuff
            if (_trigerSelector.GetAvailableValues().Contains("FrameStart"))
            {
                _trigerSelector.Value = "FrameStart";
                _triggerMode.Value = "On";
                _TriggerSource.Value = "Line1";
            }
            // ExposureMode and LineSelector are set whether or not FrameStart was offered.
            _ExposureMode.Value = "TriggerWidth";
            _LineSelector.Value = "Line1";
        }

        public void EnterNormalMode()
        {
            // USB cameras don't have 'FrameStart' - these control trigger stuff
            if (_trigerSelector.GetAvailableValues().Contains("FrameStart"))
            {
                _trigerSelector.Value = "FrameStart";
                _triggerMode.Value = "Off";
                _TriggerSource.Value = "Line1";
            }
            _ExposureMode.Value = "Timed";
            _LineSelector.Value = "Line1";
        }

        /// <summary>
        /// Shared by CanDoLXMode for each of the five features.
        /// </summary>
        private static bool IsChangeable(EnumFeature feature)
        {
            return feature.IsAvailable && feature.IsImplemented && feature.IsWritable;
        }
    }
}
