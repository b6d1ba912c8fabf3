/*
 * Runs a capture provider on top of BaseImageProvider, with subclasses supplying only the camera
 * proxy for a chosen device. SetupDevice builds that proxy, installs it as
 * ImageProvider.CurrentDevice and subscribes to its events; notifications are passed on, and a
 * disconnect becomes a DeviceLost capture event. OnDeviceClosed detaches and disposes the proxy.
 * Most other members forward to the image provider or the current proxy, so their results depend
 * on SetupDevice having run.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System;
using System.Threading.Tasks;

namespace RenreVia.Base
{
    /// <summary>
    /// This is a SsimpleCaptureProvider with the parameterized BaseImageProvider
    /// </summary>
    public abstract class SimpleCaptureProvider : RenreVia.Base.CaptureProviderBase<BaseImageProvider>
    {
        /// <summary>
        /// Starts false. Only PauseUnpause changes it, and it copies each new value to
        /// ImageProvider.IsPaused.
        /// </summary>
        private bool _isPaused;

        /// <summary>
        /// Called only from SetupDevice; any exception it throws is tagged as a camera error and
        /// rethrown there.
        /// </summary>
        protected abstract ICameraProxy BuildCameraProxy(DeviceTagData dtd);

        protected override void OnDeviceClosed()
        {
            RenreVia.Base.Utilities.Logger.LogStart(RenreVia.Base.Utilities.LogLevel.Debug);
            // CurrentDevice is cleared before Dispose, so HasDevice, DeviceName and the other
            // members see null rather than a proxy being torn down.
            var camera = ImageProvider.CurrentDevice;
            ImageProvider.CurrentDevice = null;
            if (camera != null)
                camera.Dispose();
            RenreVia.Base.Utilities.Logger.LogEnd(RenreVia.Base.Utilities.LogLevel.Debug);
        }

        /// <summary>
        /// On .NET Framework these attributes let the catch below see corrupted-state exceptions
        /// such as access violations raised inside native camera code.
        /// </summary>
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void SetupDevice(DeviceTagData dtd)
        {
            RenreVia.Base.Utilities.Logger.LogStart(RenreVia.Base.Utilities.LogLevel.Debug);
            try
            {
                ImageProvider.CurrentDevice = BuildCameraProxy(dtd);
                // Subscribed only after the proxy is assigned; if BuildCameraProxy throws, the
                // previous CurrentDevice is left as it was.
                ImageProvider.CurrentDevice.NotificationMessage += CurrentDeviceOnNotificationMessage;
                ImageProvider.CurrentDevice.Disconnected += CurrentDevice_Disconnected;
            }
            catch (Exception e)
            {
                // DeviceName reads ImageProvider.CurrentDevice, so the device tag is whatever
                // proxy is set at the moment of failure, or null if none is.
                e.SetCategory(ErrorCategory.Camera)
                    .SetSubCategory(ProviderDescription)
                    .SetDevice(DeviceName);
                // Rethrows with the original stack trace; the closing LogEnd call is skipped on
                // this path.
                throw;
            }
            RenreVia.Base.Utilities.Logger.LogEnd(RenreVia.Base.Utilities.LogLevel.Debug);
        }

        private void CurrentDeviceOnNotificationMessage(object sender, NotificationEventArgs notificationEventArgs)
        {
            OnNotificationMessage(notificationEventArgs);
        }

        private void CurrentDevice_Disconnected(object sender, EventArgs e)
        {
            SendCaptureEvent(CaptureEvents.DeviceLost);
        }

        /// <summary>
        /// All three conditions must hold: the same provider description, a current proxy, and the
        /// proxy's own IsSameDeviceAs check.
        /// </summary>
        public override bool IsSelectedDevice(DeviceTagData dtd)
        {
            return ProviderDescription == dtd.DeviceEnumerator.ProviderDescription &&
                   ImageProvider.CurrentDevice != null &&
                    AreSameDevice(ImageProvider.CurrentDevice, dtd);
        }

        protected static bool AreSameDevice(ICameraProxy currentDevice, DeviceTagData dtd)
        {
            return currentDevice != null && currentDevice.IsSameDeviceAs(dtd);
        }

        public override bool HasDevice()
        {
            return ImageProvider.CurrentDevice != null;
        }

        /// <summary>
        /// The first three cases ask the image provider; the fixed-true group holds for every
        /// device; anything else reports false.
        /// </summary>
        public override bool GetCapability(DeviceCapability capability)
        {
            bool result;
            switch (capability)
            {
                case DeviceCapability.SupportsNonLiveMode:
                    result = ImageProvider.SupportsStillCameraMode;
                    break;
                case DeviceCapability.SupportsLiveMode:
                    result = ImageProvider.SupportsLiveMode;
                    break;
                case DeviceCapability.NeedsRestartToChangeStillMode:
                    result = ImageProvider.NeedsRestartToChangeStillMode;
                    break;
                // BaseImageProvider drops frames while paused, runs the frame processor and counts
                // written frames; snapshots come from the preview frame; UpdateFrame runs transforms.
                case DeviceCapability.Pausable:
                case DeviceCapability.Still:
                case DeviceCapability.Transform:
                case DeviceCapability.FrameProcessor:
                case DeviceCapability.CanCountFrames:
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        public override bool LiveView
        {
            get
            {
                return ImageProvider.LiveView;
            }
            set
            {
                ImageProvider.LiveView = value;
                //'must do this after changing _liveView flag since image sources get set up...
                _outputFormatChooser.UpdateForLiveView(value);
                // Output formats are rebuilt from the current colour space settings after the
                // live-view switch, and a blank frame is then sent.
                _outputFormatChooser.Initialize(_colourSpaceControl.ColourSpaceId, _colourSpaceControl.BytesPerPixelElement, GetUnpackedBpp(), _colourSpaceControl.ColorPlanes);
                SendBlankFrame();
            }
        }

        /// <summary>
        /// Exposing stays true for the whole awaited capture and is reset in finally, so a
        /// cancelled or failed capture also clears it.
        /// </summary>
        protected override async System.Threading.Tasks.Task<BufferFrame> CaptureStillFrameImpl(System.Threading.CancellationToken token)
        {
            try
            {
                Exposing = true;
                return await ImageProvider.CaptureStillFrame(token);
            }
            finally
            {
                Exposing = false;
            }
        }

        /// <summary>
        /// These three members return null when no proxy is set.
        /// </summary>
        public override string DeviceName => ImageProvider.CurrentDevice?.Name;

        public override string DeviceInfo => ImageProvider.CurrentDevice?.InfoText;

        protected override double? ActualFrameRate => ImageProvider.CurrentDevice?.FrameRate;

        public override bool IsPaused => _isPaused;

        public override void PauseUnpause()
        {
            // Each call flips the state; two calls in a row return to the starting state.
            _isPaused = !_isPaused;
            ImageProvider.IsPaused = _isPaused;
        }

        protected override ControlMap GetControls()
        {
            RenreVia.Base.Utilities.Logger.LogStart(RenreVia.Base.Utilities.LogLevel.Debug);
            // Passes this provider to the image provider, which builds the control map from it.
            return ImageProvider.GetControls(this);
        }

        protected override bool PersistCaptureControls => true;

        protected override BaseImageProvider CreateImageProviderAndHookupEvents()
        {
            return new BaseImageProvider();
        }

        public override System.Drawing.Imaging.PixelFormat GetTransformPixelFormat()
        {
            // Falls back to DontCare when the image provider or its current device is null.
            return ImageProvider?.CurrentDevice?.GetTransformPixelFormat() ?? System.Drawing.Imaging.PixelFormat.DontCare;
        }

        public override IFrameProcessor FrameProcessor
        {
            get => ImageProvider.FrameProcessor;
            set => ImageProvider.FrameProcessor = value;
        }

        protected override ColourSpaceId GetSaveColourSpaceId()
        {
            // The device's forced colour space, when set, takes priority over the base choice.
            // CurrentDevice is read without a null check, so a device must be set; the same holds
            // for IsVirtual.
            return ImageProvider.CurrentDevice.GetForcedColourSpaceId() ?? base.GetSaveColourSpaceId();
        }

        public override bool IsVirtual => ImageProvider.CurrentDevice.IsVirtualCamera;
    }
}
