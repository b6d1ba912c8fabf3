using System;
using System.Linq;
using PylonC.NET;
using RenreVia.Base;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// The options class for Exposure Setup
    /// </summary>
    internal class LXExposureSetup
    {
        //Parameters for setting LX exposure
        private readonly EnumFeature _ExposureMode;
        /// <summary>
        /// Every field stays null if the constructor fails partway, because the exception is caught
        /// and only logged.
        /// </summary>
        private readonly EnumFeature _LineSelector;
        private readonly EnumFeature _TriggerSource;
        private readonly EnumFeature _trigerSelector;
        private readonly EnumFeature _triggerMode;
        private readonly BoolFeature _lineInverter;

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="hDev"></param>
        public LXExposureSetup(PYLON_DEVICE_HANDLE hDev)
        {
            // Features are looked up in order. If one is missing, those after it stay null, and
            // CanDoLXMode then reports false.
            try
            {
                _trigerSelector = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.TriggerSelector);
                _triggerMode    = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.TriggerMode);
                _TriggerSource  = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.TriggerSource);

                _ExposureMode = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.ExposureMode);
                _LineSelector = new EnumFeature(ControlNames.Dummy, hDev, EnumFeatureIds.LineSelector);
                _lineInverter = new BoolFeature(ControlNames.Dummy, hDev, BoolFeatureIds.LineInverter);
            }
            catch(Exception ex)
            {
                // We could not set up the exposure, as not all the features needed were available...
                Logger.Warn(ex, "Failed to set up Basler LX exposure support.", null, true);
            }
        }

        /// <summary>
        /// Can we switch into LX mode?
        /// </summary>
        /// <returns></returns>
        public bool CanDoLXMode()
        {
            // Call this before EnterLXMode or EnterNormalMode, which use the features without null
            // checks.
            return IsChangeable(_trigerSelector) &&
                   IsChangeable(_triggerMode) &&
                   IsChangeable(_TriggerSource) &&
                   IsChangeable(_ExposureMode) &&
                   IsChangeable(_LineSelector) &&
                   _lineInverter != null;
        }

        /// <summary>
        /// Enter LX mode
        /// </summary>
        public void EnterLXMode()
        {
            // Trigger settings are applied only when the camera offers a FrameStart trigger. The
            // selector is set first so that mode and source apply to that trigger.
            if (_trigerSelector.GetAvailableValues().Contains("FrameStart"))
            {
                _trigerSelector.Value = "FrameStart";
                _triggerMode.Value    = "On";
                _TriggerSource.Value  = "Line1";
            }

            // TriggerWidth makes the exposure last as long as the trigger line stays active.
            _ExposureMode.Value = "TriggerWidth";
            _LineSelector.Value = "Line1";
        }

        /// <summary>
        /// Enter normal mode
        /// </summary>
        public void EnterNormalMode()
        {
            // Mirrors EnterLXMode, switching the trigger off and going back to timed exposure.
            if (_trigerSelector.GetAvailableValues().Contains("FrameStart"))
            {
                _trigerSelector.Value = "FrameStart";
                _triggerMode.Value    = "Off";
                _TriggerSource.Value  = "Line1";
            }

            _ExposureMode.Value = "Timed";
            _LineSelector.Value = "Line1";
        }

        /// <summary>
        /// A feature counts only when it is present, implemented and writable, because merely
        /// reading it is not enough to change modes.
        /// </summary>
        private static bool IsChangeable(EnumFeature feature)
        {
            return (feature != null && feature.IsAvailable && feature.IsImplemented && feature.IsWritable);
        }

        /// <summary>
        /// Returns a reference to the line inverter feature, for setting in a toggle control...
        /// </summary>
        public BoolFeature GetTriggerSignal()
        {
            return _lineInverter;
        }
    }
}
