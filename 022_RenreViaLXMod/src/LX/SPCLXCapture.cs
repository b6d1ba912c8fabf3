/*
 * Runs a DirectShow camera in LX mode by handing capture, preview, status and menu work to an
 * LXManager, while the base provider still owns the device and its preview. Initialize keeps the
 * window handle, and OpenDevice then builds the manager with it; CloseDevice disposes the manager
 * and sets it to null. PrepareToCapture stores a file name provider set to numbered .png files,
 * and RunCapture passes it to the manager. StopCapture saves a status snapshot, which the next
 * GetStatus call returns once.
 */
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace RenreVia.LXMod.LX
{
    public class SPCLXCapture : Cameras.NewDirectShow.CaptureProvider
    {
        /// <summary>
        /// Set by PrepareToCapture, so that call must come before RunCapture for the manager to get
        /// a configured provider.
        /// </summary>
        private IFileNameProvider _fnp;
        /// <summary>
        /// Snapshot taken by StopCapture just before stopping; GetStatus returns it once and then
        /// clears it.
        /// </summary>
        private DeviceStatus _lastCaptureStatus;
        /// <summary>
        /// Created in OpenDevice, then disposed and set to null in CloseDevice.
        /// </summary>
        private LXManager _lxManager;
        /// <summary>
        /// Kept so OpenDevice, which runs later, can pass it to the new LXManager.
        /// </summary>
        private IWin32Window _windowHandle;

        public override int CapturedFrameCount
        {
            get { return _lxManager.NumCapturedFrames; }
        }

        public override string DeviceName
        {
            get { return string.Format(Resources.SPCLXCapture_DeviceName__0___LX_Mode_, base.DeviceName); }
        }

        public override bool Capturing
        {
            // The null check lets this be read after CloseDevice, when no manager exists.
            get { return base.Capturing || (_lxManager != null && _lxManager.Capturing); }
        }

        public override string ProviderDescription
        {
            get { return Resources.SPCLXCapture_ProviderDescription_LX_Modified_DirectShow_Cameras; }
        }

        /// <summary>
        ///     Initialize the provider, soon after construction
        /// </summary>
        /// <param name="windowHandle">Handle to an IWin32Window</param>
        public override void Initialize(IWin32Window windowHandle)
        {
            base.Initialize(windowHandle);
            _windowHandle = windowHandle;
        }

        /// <summary>
        ///     Start video capture
        /// </summary>
        /// <returns>true, if capture was started successfully</returns>
        public override bool RunCapture()
        {
            Logger.LogStart();

            // On failure this returns false before any CaptureStarting event is sent.
            if (!_lxManager.StartCapturing(_fnp, GetVideoSize()))
            {
                Logger.LogEnd("Failed to start capturing");
                return false;
            }

            SendEvent(new CaptureEventArgs {CaptureEvent = CaptureEvents.CaptureStarting});

            Logger.LogEnd();
            return true;
        }

        public override void StartPreview()
        {
            base.StartPreview();
            // The base preview starts first; if LX mode can't be enabled at the current video
            // size, the manager falls back to its default setup.
            if (!_lxManager.EnableLXMode(GetVideoSize()))
                _lxManager.ConfigureDefault();
        }

        public override void StopPreview()
        {
            // LX mode is switched off before the base preview stops, the reverse of StartPreview's
            // order.
            _lxManager.DisableLXMode();
            base.StopPreview();
        }

        /// <summary>
        ///     Stop video capture
        /// </summary>
        /// <returns>success</returns>
        public override bool StopCapture()
        {
            Logger.LogStart();

            // The snapshot and the CaptureStopped event happen only while capturing; the method
            // returns true either way.
            if (Capturing)
            {
                // The status is read before StopCapturing so that the next GetStatus still reports
                // the frame count and progress of the run that just ended.
                _lastCaptureStatus = GetStatus();
                _lxManager.StopCapturing();
                SendEvent(new CaptureEventArgs {CaptureEvent = CaptureEvents.CaptureStopped});
            }

            Logger.LogEnd();
            return true;
        }

        public override DeviceStatus GetStatus(bool allStats = false)
        {
            // The first call after StopCapture gets the saved snapshot and clears it, so later
            // calls build a live status; allStats isn't used.
            var result = _lastCaptureStatus;
            _lastCaptureStatus = null;
            if (result != null)
            {
                return result;
            }
            result = new DeviceStatus();
            if (_lxManager == null)
                return result;
            if (!_lxManager.IsInLXMode)
            {
                // Even with this warning message, the frame count and progress below are still
                // filled in.
                result.Message = Resources.SPCLXCapture_GetStatus______LX_configuration_is_incorrect_____;
            }


            result.CapturedFrames = _lxManager.NumCapturedFrames;

            result.FrameProgress = _lxManager.FrameProgress;

            return result;
        }

        /// <summary>
        ///     Make additional menu options from the current capture settings
        /// </summary>
        /// <returns>List with ToolStripItem instances</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public override IList<ToolStripItem> MakeMenuOptions()
        {
            var items = base.MakeMenuOptions();
            var options = _lxManager.MakeMenuOptions();
            // The manager's items come first and the base items follow them.
            options.AddRange(items);
            return options;
        }

        public override bool PrepareToCapture(IFileNameProvider fnp)
        {
            Logger.LogStart();

            fnp.Initialize(FileNameProviderModes.Sequence, ".png");
            _fnp = fnp;

            Logger.LogEnd();
            return true;
        }

        protected override void SetupCaptureControl()
        {
            base.SetupCaptureControl();

            var cc = _captureControl;
            // Remove the exposure control, recreate it
            var c = cc.Find(CommonPropertyIDs.Exposure);
            // The base exposure control is removed here; the manager's own exposure control takes
            // its place below, if the manager has one.
            cc.RemoveControl(c);

            var frameRateControl =
                cc.Find(CommonPropertyIDs.FrameRate) as
                    Cameras.NewDirectShow.FrameRatePropertyControl;
            if (frameRateControl != null)
            {
                // The frame rate control is initialized before LockOutFastRates is applied to it.
                frameRateControl.Initialize();
                frameRateControl.LockOutFastRates(10.0);
            }

            var expc = _lxManager.LXExposureControl;
            if (expc != null)
            {
                cc.AddControl(CategoryNames.CameraControl, expc);
            }
            var oc = _lxManager.GetOutputFormatChooser();
            // The output format chooser is always added, after any exposure control.
            cc.AddControl(CategoryNames.CameraControl, oc);
        }

        public override void OpenDevice(DeviceTagData dtd)
        {
            // The manager exists before the base opens the device and uses the handle saved by
            // Initialize.
            _lxManager = new LXManager(this, _windowHandle);
            base.OpenDevice(dtd);
        }

        public override void CloseDevice()
        {
            // The base device closes first, then LX mode is disabled and the manager is released.
            base.CloseDevice();
            _lxManager.DisableLXMode();
            _lxManager.Dispose();
            _lxManager = null;
        }

        public override bool GetCapability(DeviceCapability capability)
        {
            // Exactly these four capabilities are reported as supported; every other capability
            // returns false.
            switch (capability)
            {
                case DeviceCapability.CanDisableHardwareBinning:
                    return true;
                case DeviceCapability.HasVariableBayerPattern:
                    return true;
                case DeviceCapability.SupportsLUTs:
                    return true;
                case DeviceCapability.CanBinARGB:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Capture a single frame
        /// </summary>
        /// <param name="fnp">File name provider, will be used if the frame should be automatically saved.</param>
        /// <param name="allowPreviousFrame">
        ///     true if a previously captured frame may be returned. A
        ///     frame that was captured after this method was called may be returned.
        /// </param>
        /// <param name="cancellationToken">Can be used to cancel the capture</param>
        /// <returns>true if the frame was captured successfully.</returns>
        public override bool CaptureSingleFrame(IFileNameProvider fnp, bool allowPreviousFrame, CancellationToken cancellationToken)
        {
            // Uses the current video size; allowPreviousFrame and cancellationToken aren't passed
            // on.
            return _lxManager.CaptureSingleFrame(fnp, GetVideoSize());
        }

    }
}
