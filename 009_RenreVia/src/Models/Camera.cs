/*
 * Wraps one capture device's provider so the application can open it, preview, run limited or
 * unlimited captures, take snapshots and read status text. OpenDevice marks the camera open and
 * opens the provider, then either applies the camera's default profile or starts preview. Every
 * later device call goes through GetImpl, which refuses to work unless the camera is open. A
 * capture is prepared by setting CurrentFileNameProvider, started by RunCapture, then polled
 * through GetProgressInfo, which stops it via StopCaptureImpl once a frame or time limit is
 * reached. GetStatus builds display text and keeps two earlier status samples for a live frame
 * rate; stopping, stopping preview and provider capture events clear those samples.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Properties;
using RenreVia.UI;

namespace RenreVia.Models
{
    /// <summary>
    /// Implements ICamera over a MultiCaptureProvider, adding limit handling, file naming, profiles
    /// and notifications through the parent Application.
    /// </summary>
    public class Camera : ICamera
    {
        private readonly IControlForm _controlForm;
        private readonly DeviceTagData _deviceTagData;
        /// <summary>
        /// The provider that performs all device work. Most members reach it through GetImpl, but a
        /// few use this field directly to avoid the open check.
        /// </summary>
        private readonly MultiCaptureProvider _impl;
        private readonly Application _parent;
        /// <summary>
        /// Set only when a time-limited capture starts in RunCapture, and read by GetProgressInfo
        /// to measure elapsed time.
        /// </summary>
        private DateTime _captureStartTime;
        /// <summary>
        /// The newest accepted status sample. It becomes _dsPrev when a later sample is accepted,
        /// and the pair gives the current frame rate.
        /// </summary>
        private DeviceStatus _dsLast;
        private DeviceStatus _dsPrev;
        /// <summary>
        /// Cached snapshot naming provider, reused while successive snapshots keep the same target
        /// name.
        /// </summary>
        private IFileNameProvider _lastSingleFrameProvider;
        /// <summary>
        /// Re-entry guard for StopDueToLimitReached, so a stop already in progress is not started
        /// again.
        /// </summary>
        private bool _stoppingCapture;
        /// <summary>
        /// Full-statistics status taken when the provider reports a capture start, stop, cancel or
        /// finish. StopCapture and StopDueToLimitReached read its NotificationText.
        /// </summary>
        public DeviceStatus CaptureStatus { get; private set; }

        internal Camera(DeviceTagData deviceTagData, Application parent, MultiCaptureProvider impl,
                         IControlForm controlForm)
        {
            Controls = new Controls(parent);
            _deviceTagData = deviceTagData;
            _parent = parent;
            _impl = impl;
            _controlForm = controlForm;
            // The camera stays subscribed to provider events for its lifetime, so both handlers
            // check IsOpen before acting.
            impl.OnCaptureEvent += ImplOnOnCaptureEvent;
            impl.NotificationMessage += ImplOnNotificationMessage;
            _parent.Transforms.ROISelectionChanged += Transforms_ROISelectionChanged;
            // Starts with a default limit configuration; callers may replace it through the public
            // setter.
            CaptureConfig = new CaptureLimitConfiguration();
        }

        private void ImplOnNotificationMessage(object sender, NotificationEventArgs notificationEventArgs)
        {
            _parent.ShowNotification(notificationEventArgs.Message);
        }

        /// <summary>
        /// A region-of-interest change redraws the frame only on an open camera, because
        /// UpdateFrame is called on the provider directly, bypassing GetImpl's check.
        /// </summary>
        private void Transforms_ROISelectionChanged(object sender, EventArgs e)
        {
            if (IsOpen)
                _impl.UpdateFrame();
        }

        /// <summary>
        /// Provider events for a camera that is not open are ignored.
        /// </summary>
        private void ImplOnOnCaptureEvent(object sender, CaptureEventArgs captureEventArgs)
        {
            if (IsOpen)
                switch (captureEventArgs.CaptureEvent)
                {
                    case CaptureEvents.CaptureStarted:
                    case CaptureEvents.CaptureStopped:
                    case CaptureEvents.CaptureCancelled:
                    case CaptureEvents.CaptureFinished:
                        // Runs on the UI thread. GetStatus(true) may store the final sample, but
                        // the two clears that follow drop it, so the next run's live rate never
                        // spans two runs.
                        _parent.RunSyncInUIThread(() => { CaptureStatus = GetStatus(true); });
                        _dsPrev = null;
                        _dsLast = null;
                        break;

                    case CaptureEvents.BufferedWritePending:
                        // Detail carries the remaining buffered-frame count into the message text.
                        _parent.ShowNotification(new NotificationMessage(
                            $"Writing buffered frames, {captureEventArgs.Detail} to go.",
                            NotificationStatus.Info, false, 5));
                        break;
                }
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Output target of the prepared or running capture, or of the last snapshot.
        /// StopCaptureImpl hands it to the parent and then clears it.
        /// </summary>
        internal IFileNameProvider CurrentFileNameProvider { get; set; }

        public override string ToString()
        {
            return VideoDeviceId;
        }

        public string CaptureProviderDescription { get { return _deviceTagData.CaptureProvider.ProviderDescription; } }

        public bool IsDirectDriver { get { return _deviceTagData.CaptureProvider.IsDirectDriver; } }

        public string DeviceName { get { return _deviceTagData.DeviceName; } }

        public Controls Controls { get; }

        /// <summary>
        /// Returns the first control whose Id matches, or null when there is none.
        /// </summary>
        public Control GetControl(CommonPropertyIDs id)
        {
            return Controls.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Does nothing unless preview is already running, so it never starts preview on its own.
        /// Like every GetImpl caller, it throws when the camera is closed.
        /// </summary>
        public void RestartPreview()
        {
            if (GetImpl().Previewing)
            {
                StopPreview();
                StartPreview();
            }
        }

        /// <summary>
        /// Cancels in the provider first, then deletes the prepared output. Any deletion error,
        /// including the one thrown when no provider is set, is only logged.
        /// </summary>
        public void CancelCapture()
        {
            Tracer.Trace(LogLevel.Warning, "Stopping capture because cancel pressed in start capture form.");
            GetImpl().CancelCapture();
            try
            {
                CurrentFileNameProvider.DeleteOutput();
            }
            catch (Exception ex)
            {
                Tracer.Trace(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// The last non-null status from GetStatus; it is left unchanged when the provider returns
        /// none.
        /// </summary>
        public DeviceStatus LatestStatus { get; private set; }
        /// <summary>
        /// Builds StatusText and NotificationText on the provider's status and updates the sample
        /// pair. allStats selects the summary label and a target suffix, and turns off the live
        /// rate.
        /// </summary>
        public DeviceStatus GetStatus(bool allStats)
        {
            var ds = GetImpl().GetStatus(allStats);
            var buffer = new StringBuilder();
            if (ds != null)
            {
                if (allStats)
                    buffer.Append(Resources.RenreViaModel_GetStatus_Captured);
                else
                    buffer.Append(Capturing
                        ? Resources.RenreViaModel_GetStatus_Capturing
                        : "Previewing");

                if (buffer.Length > 0)
                    buffer.Append(" : ");
                buffer.AppendFormat(Resources.RenreViaModel_GetStatus__0__frames_, ds.CapturedFrames);
                if (ds.DroppedFrames != null)
                    buffer.AppendFormat(Resources.RenreViaModel_GetStatus___0__dropped__, ds.DroppedFrames.Value);
                if (ds.Elapsed != null)
                {
                    // Keeps the text before the first '.', so the fractional seconds are dropped.
                    // For example, "0:01:05.1234567" shows as "0:01:05".
                    buffer.AppendFormat(Resources.RenreViaModel_GetStatus_in__0__s_,
                                        ds.Elapsed.Value.ToString("g").Split('.').First());
                    // With exposures over 5 s, the current exposure and last frame time replace
                    // the frame-rate figures.
                    if (ds.FrameProgress != null && ds.FrameProgress.ExposureTimeSeconds > 5)
                    {
                        buffer.AppendFormat(", current exposure {0:F1}s ",ds.FrameProgress.ExposureTimeSeconds);
                        buffer.AppendFormat(", last frame {0:F1}s ",ds.FrameProgress.LastFrameTime.TotalSeconds);
                    }
                    else
                    {
                        // Average rate over the whole run: 300 frames in 60 s gives "5.0".
                        buffer.AppendFormat(Resources.RenreViaModel_GetStatus_at__0__fps_,
                                            (ds.CapturedFrames/ds.Elapsed.Value.TotalSeconds).ToString("F1"));
                        // Live rate over the span since the older stored sample. If _dsPrev is at
                        // 200 frames and 40 s, and ds is at 300 frames and 60 s, then 100 / 20 =
                        // "5.0". It is shown only while frames are increasing and not in summary
                        // mode.
                        if (_dsPrev?.Elapsed != null &&
                            _dsPrev.CapturedFrames < ds.CapturedFrames &&
                            !allStats)
                            buffer.AppendFormat(" (currently at {0} fps)",
                                                ((ds.CapturedFrames - _dsPrev.CapturedFrames)/
                                                 (ds.Elapsed.Value.TotalSeconds - _dsPrev.Elapsed.Value.TotalSeconds))
                                                    .ToString("F1"));
                    }
                }
                if (ds.TargetFrameRate != null)
                    buffer.AppendFormat(Resources.RenreViaModel_GetStatus_, ds.TargetFrameRate.Value.ToString("F1"));
                // Average frame size in bytes is converted to MiB, multiplied by the frame count
                // and divided by seconds. For example, 2097152-byte frames, 100 frames and 10 s
                // give 2 × 100 / 10 = "20.00".
                if (ds.AverageFrameSize != null && ds.Elapsed != null)
                    buffer.AppendFormat(Resources.RenreViaModel_GetStatus__0__MB_sec_,
                                        ((ds.AverageFrameSize.Value / 1048576.0 * ds.CapturedFrames)/ds.Elapsed.Value.TotalSeconds).ToString
                                            ("F2"));
                if (ds.Message != null)
                    buffer.AppendFormat("{0} ", ds.Message);
                if (allStats && CurrentFileNameProvider != null)
                    buffer.AppendFormat(" -> {0}", CurrentFileNameProvider.GetDisplayTarget());
                // The notification text is taken before the thermal figures are appended, so only
                // StatusText carries the cooler details.
                ds.NotificationText = buffer.ToString();
                if (ds.ThermalStats != null)
                    buffer.AppendFormat(" (Cooler at {0}%, Temp {1:F1}C, Target {2:F1}C)",
                                        ds.ThermalStats.CoolerPower,
                                        ds.ThermalStats.Temperature,
                                        ds.ThermalStats.TargetTemperature);
                ds.StatusText = buffer.ToString();

                // A sample is accepted when it has an elapsed time and either no timed sample is
                // stored yet, or it is more than 1 s later and has more frames. With _dsLast at 10
                // s and 100 frames, a sample at 10.5 s is skipped. One at 11.2 s with 112 frames
                // is stored, and the 10 s sample moves to _dsPrev.
                if (ds.Elapsed != null &&
                    (_dsLast?.Elapsed == null ||
                     (_dsLast == null || ((ds.Elapsed?.TotalSeconds ?? 0) > ((_dsLast.Elapsed?.TotalSeconds ?? 0) + 1)) &&
                      ds.CapturedFrames > _dsLast.CapturedFrames)))
                {
                    _dsPrev = _dsLast;
                    _dsLast = ds;
                }
                LatestStatus = ds;
                return ds;
            }
            return null;
        }

        public bool Capturing
        {
            get { return GetImpl().Capturing; }
        }

        /// <summary>
        /// False when closed devices throw, and also while capturing, with no device, or without a
        /// running preview.
        /// </summary>
        public bool CanCapture
        {
            get
            {
                if (Capturing)
                    return false;
                if (!GetImpl().HasDevice())
                    return false;
                if (!IsPreviewing)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Pausing is offered only during a capture, and only on devices that report the Pausable
        /// capability.
        /// </summary>
        public bool CanPause { get { return Capturing && GetImpl().GetCapability(DeviceCapability.Pausable); } }

        public bool Paused
        {
            // Reads as false whenever pausing is not possible, whatever the provider's own flag
            // says.
            get { return CanPause && GetImpl().IsPaused; }
            // Setting the same state is a no-op. A real change toggles the provider once and then
            // raises the paused or resumed event.
            set
            {
                if (!CanPause)
                    return;
                if (value != GetImpl().IsPaused)
                {
                    GetImpl().PauseUnpause();
                    _parent.SendCaptureEvent(this, value ? CaptureEvents.CapturePaused : CaptureEvents.CaptureResumed);
                }
            }
        }

        public bool IsPreviewing
        {
            get { return GetImpl().Previewing; }
        }

        public bool CanStillCapture
        {
            get { return GetImpl().GetCapability(DeviceCapability.Still); }
        }

        public bool CanDoFrameTransform
        {
            get { return GetImpl().GetCapability(DeviceCapability.Transform); }
        }

        public bool CanDoFrameProcessing
        {
            get { return GetImpl().GetCapability(DeviceCapability.FrameProcessor); }
        }

        /// <summary>
        /// Joins the provider description and device name with "::"; ToString returns the same
        /// value.
        /// </summary>
        public string VideoDeviceId
        {
            get { return CaptureProviderDescription + "::" + DeviceName; }
        }

        public bool CanCountFrames
        {
            get { return GetImpl().GetCapability(DeviceCapability.CanCountFrames); }
        }

        public int CapturedFrameCount
        {
            get { return GetImpl().CapturedFrameCount; }
        }

        CaptureControl ICamera.CaptureControl
        {
            get { return GetImpl().CaptureControl; }
        }

        internal CaptureControl CaptureControl
        {
            get { return GetImpl().CaptureControl; }
        }

        /// <summary>
        /// Steps run in order: set the current provider, capture, record it on the parent, write
        /// the optional settings file, then notify. Failure at any step is logged, shown as an
        /// error notification and returns false. CurrentFileNameProvider stays pointing at the
        /// snapshot target.
        /// </summary>
        private bool CaptureSingleFrameImpl(IFileNameProvider fileNameProvider)
        {
            try
            {
                CurrentFileNameProvider = fileNameProvider;
                GetImpl().TryCaptureSingleFrame(CurrentFileNameProvider);
                _parent.LastFileNameProvider = CurrentFileNameProvider;
                CreateCaptureSettingsFileIfWanted(fileNameProvider);
                _parent.ShowNotification(
                    new NotificationMessage(
                        string.Format("Snapshot captured to {0}", CurrentFileNameProvider.GetLastOutputFilename())));
                return true;
            }
            catch (Exception e)
            {
                Tracer.TraceException("Capturing single frame", e);
                _parent.ShowNotification(new NotificationMessage(
                                           string.Format("Snapshot failed - {0}", e.Message),
                                           NotificationStatus.Error));
                return false;
            }
        }

        /// <summary>
        /// Starts preview on the UI thread; the provider runs the callback to bind Controls to the
        /// capture control. After a failure, a half-started preview is stopped before the exception
        /// is rethrown.
        /// </summary>
        public void StartPreview()
        {
            try
            {
                _parent.RunSyncInUIThread(() => GetImpl().StartPreview(() => { Controls.SetCaptureControl(CaptureControl); }));
            }
            catch (Exception)
            {
                if (GetImpl().Previewing)
                    StopPreview();
                throw;
            }
        }

        public void StopCapture()
        {
            StopCaptureImpl();
            // The text comes from CaptureStatus, as last set by the capture-event handler.
            _parent.ShowNotification(new NotificationMessage($"Capture Stopped - {CaptureStatus.NotificationText}"));
        }

        private void StopCaptureImpl()
        {
            // The parent window stays disabled while the provider stops. The output target is
            // handed to the parent before it is cleared, and the rate samples are reset.
            using (new DisableWindow(_parent))
            {
                GetImpl().StopCapture();
                //Store the LastCaptureFile path
                _parent.LastFileNameProvider = CurrentFileNameProvider;
                CurrentFileNameProvider = null;
                _dsPrev = null;
                _dsLast = null;
            }
        }

        /// <summary>
        /// Checks the parent's capture folder before building a provider for the parent's target
        /// name. On a bad folder it shows a message and returns false, without touching the
        /// provider.
        /// </summary>
        public bool PrepareToCapture()
        {
            Tracer.TraceStart(LogLevel.Info);
            if (IsBadFolder(_parent.CaptureFolder))
            {
                _parent.ShowMessageBox(
                    $"The capture folder ({_parent.CaptureFolder}) is missing or cannot be written to.\r\n\r\nPlease select a new capture folder and try again",
                    null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                Tracer.Trace(LogLevel.Critical, "Invalid Capture Folder");
                return false;
            }
            return PrepareToCapture(CreateFileNameProvider(_parent.TargetName));
        }

        public bool PrepareToCapture(IFileNameProvider fileNameProvider)
        {
            Tracer.TraceStart(LogLevel.Info);
            // The provider is stored before the device is asked, so it remains set even when
            // preparation fails.
            CurrentFileNameProvider = fileNameProvider;
            if (GetImpl().PrepareToCapture(CurrentFileNameProvider))
            {
                Tracer.TraceEnd(LogLevel.Info, "Success");
                return true;
            }
            Tracer.TraceEnd(LogLevel.Info, "Failure");
            return false;
        }

        public bool CaptureSingleFrame()
        {
            // Takes a snapshot on the UI thread, named from the parent's target name rather than
            // an exact path.
            return _parent.RunSyncInUIThread(() => CaptureSingleFrameImpl(_parent.TargetName, false));
        }

        private bool CaptureSingleFrameImpl(string targetName, bool exactFilePath)
        {
            // Snapshot is always raised. SnapshotFinished is raised only on success, and a failure
            // adds a message box to the inner error notification.
            _parent.SendCaptureEvent(this, CaptureEvents.Snapshot);
            if (!CaptureSingleFrameImpl(GetSingleFrameFilenameProvider(targetName, exactFilePath)))
            {
                _parent.ShowMessageBox(Resources.RenreViaModel_CaptureSingleFrame_Single_frame_capture_failed_,
                    null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return false;
            }
            _parent.SendCaptureEvent(this, CaptureEvents.SnapshotFinished);
            return true;
        }

        /// <summary>
        /// An exact path gets a new ExactFileNameProvider every time. Otherwise the cached provider
        /// is reused when its target matches, with a null name compared as
        /// OldFileNameProvider.DefaultObjectName. So two "M42" snapshots share one provider, and
        /// switching to "M31" replaces the cache.
        /// </summary>
        private IFileNameProvider GetSingleFrameFilenameProvider(string targetName, bool exactFilePath)
        {
            if (exactFilePath)
                return new ExactFileNameProvider(targetName);

            if (_lastSingleFrameProvider != null)
            {
                if (_lastSingleFrameProvider.TargetObjectName == (targetName ?? OldFileNameProvider.DefaultObjectName))
                    return _lastSingleFrameProvider;
            }
            return _lastSingleFrameProvider = CreateFileNameProvider(targetName);
        }

        public bool CaptureSingleFrameTo(string filepath)
        {
            return _parent.RunSyncInUIThread(() => CaptureSingleFrameImpl(filepath, true));
        }

        /// <summary>
        /// Picks the starting progress info from the limit type, starts the capture, and then
        /// raises CaptureStarting.
        /// </summary>
        public void RunCapture()
        {
            CaptureProgressInfo progressInfo = null;
            if (CaptureConfig.CaptureLimitType == CaptureLimitType.SingleFrame)
            {
                Tracer.Trace(LogLevel.Warning, "Stopping capture because the capture type was single frame.");
                // The prepared capture is cancelled, which also deletes its output, and a snapshot
                // is taken in its place.
                CancelCapture();
                CaptureSingleFrame();
                // The configuration is reset only when no further sequence steps remain.
                if (CaptureConfig.CaptureSequenceCount <= 1)
                    CaptureConfig.Reset();
                // As at the end of any capture, the main window then steps a sequence on or ends it.
                _parent.SendCaptureEvent(this, CaptureEvents.CaptureStopped);
                return;
            }
            // A limit of 0 means no limit, so the run becomes Unlimited and CaptureStarting gets
            // null progress info.
            if (CaptureConfig.CaptureLimitValue == 0)
                CaptureConfig.CaptureLimitType = CaptureLimitType.Unlimited;
            else if (CaptureConfig.CaptureLimitType == CaptureLimitType.TimeLimited)
            {
                progressInfo = new CaptureProgressInfo(CaptureConfig, TimeSpan.Zero);
                _captureStartTime = DateTime.UtcNow;
            }
            else
                progressInfo = new CaptureProgressInfo(CaptureConfig, 0, GetExposureSeconds());
            RunCaptureImpl();
            if (CaptureStarting != null)
                CaptureStarting(this, new CaptureStartingEventArgs{ProgressInfo = progressInfo});
        }

        private double GetExposureSeconds()
        {
            // The exposure in seconds from the provider's Exposure control, or 0 when it gives
            // none.
            return _impl.CaptureControl.Find(CommonPropertyIDs.Exposure).GetExposureSeconds() ?? 0;
        }

        public CaptureLimitConfiguration CaptureConfig { get; set; }

        public void StopPreview()
        {
            Tracer.Trace(LogLevel.Info, "Stopping preview from Camera object");
            _parent.RunSyncInUIThread(() =>
            {
                Controls.SetCaptureControl(null);
                GetImpl().StopPreview();
                _dsPrev = null;
                _dsLast = null;
            });
        }

        /// <summary>
        /// Polled during a capture. It returns progress while a limit has not been reached, and
        /// null once the limit stops the capture or for types that have no limit.
        /// </summary>
        CaptureProgressInfo ICamera.GetProgressInfo()
        {
            if (CaptureConfig == null)
                return null;
            switch (CaptureConfig.CaptureLimitType)
            {
                case CaptureLimitType.FrameLimited:
                    // Frame limits need a device that counts frames. Otherwise the run is switched
                    // to Unlimited with value 0, and the user is told.
                    if (CanCountFrames)
                    {
                        var num = CapturedFrameCount;
                        Tracer.Trace(LogLevel.Spam, "Captured frame count is {0}", num);
                        // At or over the limit the capture is stopped. Null is then returned
                        // instead of progress.
                        if (num >= CaptureConfig.CaptureLimitValue)
                            StopDueToLimitReached("Stopping capture because capture frame limit reached.");
                        else
                            return new CaptureProgressInfo(CaptureConfig, num, GetExposureSeconds());
                    }
                    else
                    {
                        CaptureConfig.CaptureLimitType = CaptureLimitType.Unlimited;
                        CaptureConfig.CaptureLimitValue = 0;
                        _parent.ShowMessageBox(
                            Resources
                                .RenreViaModel_OnTimer_Unable_to_get_frame_info_from_camera__The_capture_will_run_in_unlimited_mode_,
                            null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation,
                            System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                    break;

                case CaptureLimitType.TimeLimited:
                    // With a 60 s limit, 61 s after _captureStartTime the capture stops; at 30 s,
                    // progress for 30 s is returned.
                    var err = (DateTime.UtcNow - _captureStartTime);
                    if (err.TotalSeconds >= CaptureConfig.CaptureLimitValue)
                        StopDueToLimitReached("Stopping capture because capture time limit reached.");
                    else
                    {
                        return new CaptureProgressInfo(CaptureConfig, err);
                    }
                    break;
            }
            return null;
        }

        private void StopDueToLimitReached(string stopReason)
        {
            if (_stoppingCapture)
                return;
            try
            {
                _stoppingCapture = true;
                Tracer.Trace(LogLevel.Warning, stopReason);
                StopCaptureImpl();

                // The completion notice is skipped inside a multi-step sequence and when the
                // configuration suppresses it.
                if (CaptureConfig.CaptureSequenceCount <= 1 && !CaptureConfig.SuppressCompletionNotification)
                    _parent.ShowNotification(
                        new NotificationMessage(Resources.RenreViaModel_OnTimer_Capture_complete_ + " " +
                                                CaptureStatus.NotificationText));
            }
            finally
            {
                // Cleared in finally so that a failed stop does not block later stops.
                _stoppingCapture = false;
            }
        }

        /// <summary>
        /// Reports whether another sequence step follows: more than one step remains and the type
        /// is frame, time or single-frame limited. In every other case it also resets the
        /// configuration to Unlimited with value 0. The count itself is not changed here.
        /// </summary>
        bool ICamera.MoreInSequence()
        {
            if (CaptureConfig == null)
                return false;

            if (CaptureConfig.CaptureSequenceCount > 1)
            {
                switch (CaptureConfig.CaptureLimitType)
                {
                    case CaptureLimitType.FrameLimited:
                    case CaptureLimitType.TimeLimited:
                    case CaptureLimitType.SingleFrame:
                        return true;
                }
            }

            CaptureConfig.CaptureLimitType = CaptureLimitType.Unlimited;
            CaptureConfig.CaptureLimitValue = 0;
            return false;
        }

        public event EventHandler<CaptureStartingEventArgs> CaptureStarting;

        public void TogglePreview()
        {
            if (!IsPreviewing)
                StartPreview();
            else
                StopPreview();
        }

        /// <summary>
        /// Gate for device operations: throws InvalidOperationException unless OpenDevice has
        /// marked the camera open.
        /// </summary>
        private MultiCaptureProvider GetImpl()
        {
            if (!IsOpen)
                throw new InvalidOperationException("Can only perform this operation on the selected camera");
            return _impl;
        }

        internal DeviceTagData GetTag()
        {
            return _deviceTagData;
        }

        private void StartPreviewOnSelectedDeviceLoadingDefaultProfile()
        {
            // Preview is started here only when no default profile was applied. Applying a profile
            // starts preview itself, as the IsPreviewing check that follows it
            // shows.
            if (GetImpl().HasDevice() && !ApplyDefaultProfile())
            {
                StartPreview();
            }
        }

        /// <summary>
        /// Returns true whenever a non-empty default profile name exists, even if loading it or
        /// starting preview fails. Preview errors are logged and not thrown.
        /// </summary>
        private bool ApplyDefaultProfile()
        {
            Tracer.TraceStart(LogLevel.Warning);
            //See if a default profile is defined
            var defaultProfile = GetDefaultProfileForCamera();
            if (!string.IsNullOrEmpty(defaultProfile))
            {
                var captureControl = GetImpl().CaptureControl;
                //Load the profile
                if (!captureControl.LoadCaptureProfile(defaultProfile))
                {
                    _parent.ShowNotification(
                        new NotificationMessage(
                            "The default profile for this camera failed to load correctly. Check controls then re-save the profile to fix.",
                            NotificationStatus.Warning));
                }
                // The device opens stopped, so the profile's settings are applied before preview starts.
                try { if (!IsPreviewing) StartPreview(); } catch (Exception ex) { Tracer.TraceException("Starting preview with the default profile", ex); }

                if (!IsPreviewing)
                {
                    //It didn't start - disable the default profile
                    Tracer.Trace(LogLevel.Critical, "Camera not previewing after loading default profile - disabling default profile");
                    // Clearing the entry makes later opens find an empty name and skip the
                    // profile. A null device name is stored under the "" key.
                    _parent.Settings.DefaultProfilesByCamera[DeviceName ?? ""] = "";
                }
                _controlForm.ActiveProfileName = defaultProfile;
                Tracer.TraceEnd(LogLevel.Warning,"Profile applied");

                Controls.SetCaptureControl(captureControl);
                return true;
            }
            Tracer.TraceEnd(LogLevel.Warning,"No default defined for this camera");
            return false;
        }

        private string GetDefaultProfileForCamera()
        {
            // The lookup uses the provider's device name. It returns null when that name is null
            // or has no entry.
            var deviceName = GetImpl().DeviceName;
            if (deviceName == null)
                return null;

            string defaultProfile;
            _parent.Settings.DefaultProfilesByCamera.TryGetValue(deviceName, out defaultProfile);
            return defaultProfile;
        }

        private IFileNameProvider CreateFileNameProvider(string objectName)
        {
            return CreateFileNameProvider(_parent.CaptureFolder, objectName);
        }

        public static IFileNameProvider CreateFileNameProvider(string captureFolder, string objectName)
        {
             // Names come from the capture folder, the object name and the global default
             // settings.
             return new FileNameProvider(captureFolder, objectName, new FileNameSettings(Settings.Default));
        }

        private void CreateCaptureSettingsFileIfWanted(IFileNameProvider currentFileNameProvider)
        {
            if (_parent.Settings.CreateCameraSettingsFile)
            {
                // Writes the current control state next to the capture output, only when the
                // setting asks for it.
                _controlForm.WriteControlState(currentFileNameProvider.GetCaptureSettingsFileName());
            }
        }

        public void WriteSettingsFile(string filename)
        {
            _controlForm.WriteControlState(filename);
        }
        private void RunCaptureImpl()
        {
            //Retain a reference for writing the capturesettings
            var cfnp = CurrentFileNameProvider;
            // The device gets a frame limit only for frame-limited runs, for example 500 frames;
            // otherwise it gets null. The settings file is then written for the provider read
            // before the call.
            GetImpl().RunCapture(CaptureConfig.CaptureLimitType == CaptureLimitType.FrameLimited ? CaptureConfig.CaptureLimitValue : (int?)null);
            CreateCaptureSettingsFileIfWanted(cfnp);
        }

        internal bool OpenDevice()
        {
            try
            {
                // IsOpen must be set first, because GetImpl refuses every call while it is false.
                IsOpen = true;
                GetImpl().OpenDevice(GetTag());
                StartPreviewOnSelectedDeviceLoadingDefaultProfile();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Opening Camera", ex);
                _parent.ShowMessageBox(
                    $"Camera could not be started\r\n\r\n{ex.Message}",
                    null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                // Cleanup after a failed open stops any running preview and closes the device,
                // logging each failure separately, then marks the camera closed again.
                try
                {
                    if (_impl.Previewing)
                        StopPreview();
                }
                catch (Exception ex1)
                {
                    Tracer.TraceException("Stopping Preview after Open failed", ex1);
                }
                try
                {
                    _impl.CloseDevice();
                }
                catch (Exception ex1)
                {
                    Tracer.TraceException("Closing device after Open failed", ex1);
                }
                IsOpen = false;
                return false;
            }
        }

        /// <summary>
        /// IsOpen is cleared even if closing throws, and the exception still propagates. On a
        /// camera that is not open, GetImpl throws before anything is closed.
        /// </summary>
        internal void CloseDevice()
        {
            try
            {
                GetImpl().CloseDevice();
            }
            finally
            {
                IsOpen = false;
            }
        }

        /// <summary>
        /// A folder counts as bad when it is empty, missing, relative or under Program Files. It
        /// also counts as bad when a test file with a GUID name cannot be written there. A failure
        /// to delete the test file is ignored.
        /// </summary>
        public static bool IsBadFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return true;
            if (!System.IO.Directory.Exists(folder))
                return true;
            if (!System.IO.Path.IsPathRooted(folder))
                return true;
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Prefix match on the Program Files path, so any folder beneath it is rejected.
            if (programFiles.Length > 0 && folder.StartsWith(programFiles))
                return true;

            //Test for write
            var tf = Guid.NewGuid();
            var testFile = System.IO.Path.Combine(folder, tf + ".txt");
            try
            {
                System.IO.File.WriteAllText(testFile, @"RenreVia test file for checking folder permissions");
            }
            catch (Exception)
            {
                return true;
            }
            try
            {
                System.IO.File.Delete(testFile);
            }
            catch
            {}
            return false;
        }

        public void ApplySelectedTransform()
        {
            // Both hooks are cleared first, so at most one is active afterwards. A frame processor
            // takes precedence over a frame transform.
            _impl.FrameProcessor = null;
            _impl.FrameTransform = null;

            if (CanDoFrameProcessing && _parent.Transforms.SelectedTransform?.FrameProcessor != null)
            {
                _impl.FrameProcessor = _parent.Transforms.SelectedTransform?.FrameProcessor;
            }
            else if (CanDoFrameTransform && _parent.Transforms.SelectedTransform != null)
            {
                _impl.FrameTransform = _parent.Transforms.SelectedTransform.FrameTransform;
            }
        }

        public string GetDarkLibraryFolder()
        {
            // Builds the dark-library folder from the settings capture folder, the device name and
            // the current control values. Missing exposure, gain or binning values are passed on
            // as null.
            var exp = Controls.Exposure;
            var gain = Controls.Gain;
            return DarkFileNameProvider.GetDarkBrowseFolder(_parent.Settings.CaptureFolder, DeviceName,
                                                            Controls.ColourSpace.Value?.ToString(), Controls.Resolution.Value?.ToString(),
                                                            Controls.Binning?.Value?.ToString(), exp?.ExposureMs,
                                                            gain?.Value?.ToString());
        }
    }
}
