/*
 * Wraps a camera behind a base class that runs a background grab thread, which delivers frames
 * through events and adds shared controls such as debayering, frame-rate limit and timestamp.
 * GetControls must run before StartPreview, because it stores the resolution, colour-space and
 * exposure controls and the periodic auto-control refresh that preview and the grab loop use.
 * StartPreview starts the grab thread and pumps UI events until the thread's setup succeeds or
 * fails. StopPreview signals the stop event, cancels the frame in progress and waits for the
 * thread within a timeout. The UI thread and the grab thread share the stop and running events,
 * the per-frame cancellation source (guarded by a lock), the frame start time and the exposure.
 * Derived classes supply setup, tear-down, the grab of a single frame and the camera's own
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Memory;
using RenreVia.Base.Utilities;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Base
{
    /// <summary>
    /// Represents an abstract camera
    /// </summary>
    public abstract class CameraProxyBase : ICameraProxy
    {
        private readonly PerformanceTrace _perfTrace = new PerformanceTrace();
        /// <summary>
        /// Set by StartPreview and joined by StopGrabThread; IsRunning reports whether it is still
        /// alive.
        /// </summary>
        private Thread _grabthread;
        /// <summary>
        /// DateTime.MinValue means no frame is in progress, which makes FramePercentComplete return
        /// null in still mode.
        /// </summary>
        private DateTime _frameStart;
        /// <summary>
        /// Exposure in seconds, converted by SetExposure from the exposure control's milliseconds.
        /// </summary>
        protected double _exposure = 0;
        protected OutputFormatChooser _outputFormatChooser;
        private TimeSpan _lastFrameTime;
        /// <summary>
        /// Set by the grab thread once setup has finished, whether it succeeded or failed, so that
        /// StartPreview can stop waiting.
        /// </summary>
        private readonly AutoResetEvent _runningEvent = new AutoResetEvent(false);
        /// <summary>
        /// Read without blocking by IsStopSignalled and set by StopPreview; it must be Reset before
        /// the next StartPreview, or the new grab loop would exit at once.
        /// </summary>
        protected readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Lets the default-to-auto output format setting apply only to the first preview of this
        /// instance.
        /// </summary>
        private bool _firstPreview = true;
        private readonly RateMeasure _rateMeasure = new RateMeasure("Frame received from camera");
        /// <summary>
        /// Serialises publishing and clearing _frameCancel on the grab thread against cancelling it
        /// from SafeCancelFrame on another thread.
        /// </summary>
        private object _cancelLock = new object();
        private bool _isPreviewing;
        private FrameRateLimitControl _rateLimit;
        private IDiscreteValuePropertyControl _timestamp;
        private DebayerControl _debayerControl;
        private Periodic _autoControlsRefresh;
        protected ColourSpaceInfo _colourSpaceInfo;
        private Exception _startException;
        private ControlMap _controlMap;
        /// <summary>
        /// Cancellation source for the frame currently being grabbed; it is null between frames.
        /// </summary>
        private CancellationTokenSource _frameCancel;
        /// <summary>
        /// ROI centre as fractions of the maximum binned size, kept across a preview restart.
        /// </summary>
        private PointF? _roiCenter;

        protected CameraProxyBase(DeviceTagData dtd)
        {
            DeviceTagData = dtd;
            Name = dtd.DeviceName;
        }

        /// <summary>
        /// Appends the text with a single space separator, so calling it twice appends twice.
        /// </summary>
        protected void AppendToName(string newBit)
        {
            Name = Name + " " + newBit;
        }

        /// <summary>
        /// Implementation of getting the controls that should be displayed for this camera. This method will be called by 
        /// GetControls() after is has done some initialisation. All control dependencies etc., will be set up, any FileWriter
        /// and ExposureTime controls will have been assigned correctly, so simply gathering the controls from various sources
        /// and organising them into sensible groups is all that has to be done.
        /// </summary>
        /// <param name="previewControl"><see cref="IPreviewControl"/> object to use when constructing the property controls</param>
        /// <returns>A list of the available controls by name</returns>
        protected abstract ControlMap GetControlsImpl(IPreviewControl previewControl);

        protected double ExposureMS => _exposure * 1000;

        public virtual IntPtr CameraHandle => IntPtr.Zero;

        /// <summary>
        /// Some implementations may need to do heavyweight processing before a control value
        /// is refreshed - this returns true to indicate that the refresh should be done on a 
        /// thread other than the UI thread
        /// </summary>
        public virtual bool ControlValuesRequireUIThread => false;

        /// <summary>
        /// Return an enumeration of the gain levels of interest for this camera
        /// The default implementation returns nothing
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<int> GetGainsOfInterest()
        {
            yield break;
        }

        /// <summary>
        /// Static implementation returns true 
        /// </summary>
        public virtual bool LiveMode { get => true; set => throw new InvalidOperationException(); }

        public virtual Task<BufferFrame> CaptureStillFrame(CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public virtual void FrameProcessed()
        {
        }

        /// <summary>
        /// The lock keeps the grab thread from swapping or clearing the source while Cancel runs.
        /// ObjectDisposedException is possible because the grab loop disposes each source at the
        /// end of its using block.
        /// </summary>
        protected void SafeCancelFrame()
        {
            // Signal cancellation of the current frame - for use when stopping
            try
            {
                lock (_cancelLock)
                {
                    _frameCancel?.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                // Cancellation source has been disposed already
            }
        }

        public virtual bool CanRunStillMode { get => false; }

        public virtual bool NeedsRestartToChangeStillMode { get => false; }

        public string Name { get; set; }

        public double? FrameRate { get; set; }

        /// <summary>
        /// Exceptions from disposal are tagged with camera and device data before being rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                SetExceptionData(ex);
                throw;
            }
        }
        /// <summary>
        /// After these events are disposed, IsStopSignalled reports true and StopPreview skips
        /// setting the stop event.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Logger.LogStart(LogLevel.Info);

            _runningEvent.Dispose();
            _stopEvent.Dispose();
        }

        public DeviceTagData DeviceTagData { get; }

        protected IExposureProperty _exposureControl { get; private set; }

        /// <summary>
        /// Allow derived types to force debayering - should be used sparingly for 
        /// cameras that claim RAW capabilities but never actually output RGB formats
        /// </summary>
        public virtual bool ForceDebayerOptionAvailable => false;

        /// <summary>
        /// In still mode a change is applied only when ExposureUpdatesApplyToStillFramesInProgress
        /// allows it; in live mode it is always applied.
        /// </summary>
        private void ExposureOnChanged(object sender, EventArgs eventArgs)
        {
            if (LiveMode || ExposureUpdatesApplyToStillFramesInProgress)
                SetExposure(sender);
        }

        public virtual bool ExposureUpdatesApplyToStillFramesInProgress => true;

        /// <summary>
        /// Converts milliseconds to seconds and asks the output format chooser for its
        /// long-exposure format when exposure is at least 2 s or the camera is not in live mode.
        /// For example, 2500 ms gives 2.5 s, which selects it.
        /// </summary>
        protected void SetExposure(object sender)
        {
            if (sender is IExposureProperty exposure)
            {
                _exposure = exposure.ExposureMs / 1000.0;
                _outputFormatChooser?.SetAppropriateFormat(_exposure >= 2.0 || !LiveMode);
            }
        }

        protected IResolution _resolutionControl { get; private set; }
        protected IColourSpaceControl _colourControl { get; private set; }

        /// <summary>
        /// Searches every category of the map returned by GetControls and returns the first control
        /// with the id, or null; it cannot be used before GetControls has run.
        /// </summary>
        protected IBasePropertyControl FindControl(CommonPropertyIDs id)
        {
            return _controlMap.SelectMany(x => x.Controls).FirstOrDefault(x => x.Id == id);
        }

        public virtual int BadFrameCount => 0;

        /// <summary>
        /// Returns null for live exposures of 1 s or less and for still mode with no frame started.
        /// Otherwise elapsed is measured from _frameStart, e.g. 3 s into a 10 s exposure.
        /// </summary>
        public virtual FrameProgress FramePercentComplete
        {
            get
            {
                var exposure = _exposure;

                if (exposure <= 1.0 && LiveMode)
                    return null;

                if (!LiveMode && _frameStart == DateTime.MinValue)
                    return null;
                var start = _frameStart;

                var elapsed = (DateTime.UtcNow - start).TotalSeconds;
                return new FrameProgress()
                {
                    ExposureElapsedSeconds = elapsed,
                    ExposureTimeSeconds = exposure,
                    LastFrameTime = _lastFrameTime
                };
            }
        }

        public virtual string InfoText => null;
        public virtual AdditionalStatus AdditionalStatus => null;



        public event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        public event EventHandler<NotificationEventArgs> NotificationMessage;
        public event EventHandler<EventArgs> Disconnected;

        /// <summary>
        /// Shows an error notification and then raises Disconnected.
        /// </summary>
        protected virtual void RaiseDisconnectedEvent(string reason)
        {
            OnNotificationMessage(new NotificationEventArgs(new NotificationMessage("Your camera seems to have been disconnected or has stopped responding. Try re-selecting the camera, closing and then re-opening RenreVia or unplugging and re-plugging the camera. The error detail is : " + reason, NotificationStatus.Error, true, 30)));
            Disconnected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Takes its size from the resolution control, so GetControls must have run first. Binning
        /// is recorded as 0 when none is given.
        /// </summary>
        protected virtual BufferFrame CreateFrame(float? pixelSize = null, int? binning = null)
        {
            Size size = _resolutionControl.GetSize();
            BufferFrame f = new BufferFrame(size.Width, size.Height, _colourSpaceInfo, Name);
            f.Info.CameraName = Name;
            if (pixelSize != null)
            {
                f.Info.PixelSize = new SizeF((float)pixelSize, (float)pixelSize);
            }
            f.Info.XBinning = f.Info.YBinning = binning ?? 0;
            return f;
        }

        /// <summary>
        /// Debayering counts as off when there is no debayer control.
        /// </summary>
        public PixelFormat GetTransformPixelFormat()
        {
            return _colourSpaceInfo.DeterminePixelFormat(_debayerControl?.BoolValue ?? false);
        }

        /// <summary>
        /// Determines whether the supplied tag refers to this device or not.
        /// </summary>
        /// <param name="dtd"></param>
        /// <returns></returns>
        public bool IsSameDeviceAs(DeviceTagData dtd)
        {
            return dtd.DeviceName == Name &&
                   dtd.DeviceTag == DeviceTagData.DeviceTag &&
                   ReferenceEquals(dtd.DeviceEnumerator, DeviceTagData.DeviceEnumerator);
        }

        public virtual double GetExposureMs()
        {
            return _exposure * 1000;
        }

        public ColourSpaceId? GetForcedColourSpaceId() => _debayerControl?.ForcedColourSpace;

        public virtual DeviceInfo GetDeviceInfo()
        {
            return null;
        }

        #region Controls

        /// <summary>
        /// Returns a collection of the controls available for this camera, based on the
        /// previewControl supplied.
        /// </summary>
        /// <param name="previewControl"></param>
        /// <returns>The property controls</returns>
        public ControlMap GetControls(IPreviewControl previewControl)
        {
            _controlMap = GetControlsImpl(previewControl);

            foreach (var c in _controlMap.SelectMany(x => x.Controls))
            {
                c.IsFromCamera = true;
            }

            // These casts throw if a control with the id exists but has another type; FindControl
            // returns null when none exists.
            _resolutionControl = (IResolution)FindControl(CommonPropertyIDs.Resolution);
            _colourControl = (IColourSpaceControl)FindControl(CommonPropertyIDs.ColourSpace);

            // Runs after the resolution and colour controls are found, because the debayer
            // decision needs _colourControl.
            AddCommonControls(previewControl, _controlMap);
            _outputFormatChooser = FindControl(CommonPropertyIDs.OutputFormat) as OutputFormatChooser;
            _outputFormatChooser?.AddAutoOption();
            var exposure = FindControl(CommonPropertyIDs.Exposure);
            if (exposure != null)
            {
                exposure.Changed += ExposureOnChanged;
                _exposureControl = (IExposureProperty)exposure;
            }
            _timestamp = FindControl(CommonPropertyIDs.Timestamp) as IDiscreteValuePropertyControl;

            _autoControlsRefresh = new Periodic(RefreshAutoControls, TimeSpan.FromSeconds(1));
            return _controlMap;
        }

        /// <summary>
        /// Called through _autoControlsRefresh from the grab loop, no more than the Periodic's
        /// one-second interval allows.
        /// </summary>
        protected virtual void RefreshAutoControls()
        {
            // Overrideable default implementation does nothing
        }

        protected static void Refresh(IValuePropertyControl controlT)
        {
            if (controlT != null)
            {
                // If the control is in Auto mode, the user can't change the value manually
                // so periodically re-check the control so displayed value/sequence is up to date
                if (controlT.Automatic || !controlT.ManualAvailable)
                    controlT.Refresh();
            }
        }

        /// <summary>
        /// The debayer control is added when any colour-space name contains "raw" (any case), when
        /// the subclass forces it, or when the current colour space is raw, and it goes first in
        /// the capture-format category. The rate-limit control is always created and is used for
        /// frame due times even if there is no camera-controls category to show it in.
        /// </summary>
        private void AddCommonControls(IPreviewControl previewControl, ControlMap controls)
        {
            //=========================            
            //IMAGE CONTROLS
            //=========================
            if (_colourControl != null && (_colourControl.AvailableValues.Any(x => x.ToLower().Contains("raw")) || ForceDebayerOptionAvailable || _colourControl.ColourSpaceId.IsRaw()))
            {
                // The camera produces RAW or is overidding the AvailableValues
                var imageControls = controls.GetCategory(CategoryNames.CaptureFormatAndArea);

                _debayerControl = new DebayerControl(_colourControl, previewControl, !ForceDebayerOptionAvailable);
                imageControls.Insert(0, _debayerControl);
            }
            else
            {
                _debayerControl = null;
            }
            //=========================
            //CAMERA CONTROLS
            //=========================

            _rateLimit = new FrameRateLimitControl(previewControl);

            var cameraControls = controls.GetCategory(CategoryNames.CameraControls);

            if (cameraControls != null)
            {
                //Insert the rate limit control before the gain control
                var index = cameraControls.FindIndex(x => x.Id == CommonPropertyIDs.Gain);
                // FindIndex returns -1 when there is no Gain control, so the rate limit then goes
                // first.
                cameraControls.Insert(index == -1 ? 0 : index, _rateLimit);
            }

            //=========================
            //Timestamp control
            //=========================
            if (!IsVirtualCamera)
            {
                var imageControls = controls.GetCategory(CategoryNames.ImageControls);
                // Starts off; the grab loop adds a timestamp to frames only while its value equals
                // the "On" resource string.
                var timestamp = new DiscreteValuePropertyControl(new SimpleOnOffFeature(ControlNames.TimestampFrames, false), previewControl, false)
                { Id = CommonPropertyIDs.Timestamp, ToolTip = Resource.CameraProxyBase_AddCommonControls_Add_a_timestamp_to_each_frame_that_will_be_saved_to_any_capture_file_ };
                imageControls.Insert(0, timestamp);
            }

        }

        public virtual bool IsVirtualCamera => false;

        #endregion

        public int FrameCapturedCount { get; private set; }

        /// <summary>
        /// Subclasses can override this to block until a frame is wanted; returning false ends the
        /// grab loop.
        /// </summary>
        protected virtual bool WaitForFrameNeeded()
        {
            if (IsStopSignalled()) return false;
            return true;
        }

        /// <summary>
        /// WaitOne(0) polls without blocking. If the event has already been disposed, that counts
        /// as a stop, so loops end instead of spinning.
        /// </summary>
        protected bool IsStopSignalled()
        {
            try
            {
                return _stopEvent.WaitOne(0);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "StopEvent already discarded");
                return true;
            }
        }

        protected virtual void BeforeGrabFrameStarts() => SetFrameStartTime();

        /// <summary>
        /// On .NET Framework these attributes let the catch blocks see corrupted-state exceptions
        /// raised from native camera code.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private void GrabThreadProc()
        {
            try
            {
                UISyncLockout.LockoutThread();
                Logger.LogStart(LogLevel.Debug);
                _startException = null;
                try
                {
                    // Cleared before setup so no stale start time from a previous run feeds
                    // progress reporting.
                    _frameStart = DateTime.MinValue;
                    SetupGrabThread();
                    Logger.Flush();
                }
                catch (Exception e)
                {
                    SetExceptionData(e);
                    _startException = e;
                    Logger.Error(e, "Setting up grab thread");
                    // Release the waiting thread
                    try
                    {
                        // Releases StartPreview, which then finds _startException and throws. The
                        // thread waits a second and then reports a disconnect.
                        _runningEvent.Set();
                    }
                    catch (Exception)
                    {
                        // Swallow any exceptions on disposed objects here
                    }
                    Thread.Sleep(1000);
                    RaiseDisconnectedEvent("Error setting up the camera - " + e.Message);
                    return;
                }

                try
                {
                    _runningEvent.Set();
                }
                catch (ObjectDisposedException e)
                {
                    Logger.Warn(e, "Running event has been disposed when starting grab thread. Camera lost?");
                    Thread.Sleep(1000);
                    RaiseDisconnectedEvent("Error setting up the camera - " + e.Message);
                    return;
                }

                // Counts frames delivered during this run; the outer finally resets it to 0 when
                // the thread ends.
                FrameCapturedCount = 0;

                while (true)
                {
                    if (!WaitForFrameNeeded()) break;

                    BeforeGrabFrameStarts();

                    // Each frame gets its own source, published under the lock so that StopPreview
                    // can cancel exactly the current grab.
                    using (var frameCancel = new CancellationTokenSource())
                    {
                        lock (_cancelLock)
                        {
                            _frameCancel = frameCancel;
                        }

                        try
                        {
                            if (IsStopSignalled()) break;

                            BufferFrame f = GrabFrameWithRateLimit(DateTime.UtcNow, frameCancel.Token);
                            // FrameCompleted is raised even when the grab returned null, e.g.
                            // after a stop or a cancel.
                            FrameCompleted?.Invoke(this, new GenericEventArgs<BufferFrame>(f));

                            if (f != null)
                            {
                                FrameCapturedCount++;
                                f.SetFlag(FrameFlags.FromCamera);
                                f.CheckValid();
                                _rateMeasure.Tick();

                                // Debayer settings are applied only to non-RGB frames and only
                                // while the debayer control is available.
                                if (_debayerControl != null && f.Info.ColourSpaceId != ColourSpaceId.RGB && _debayerControl.Available)
                                    f.SetDebayer(_debayerControl.ShouldDebayer, _debayerControl.ForcedColourSpace);
                                if (_timestamp != null && _timestamp.Value == Resource.SimpleOnOffFeature_SimpleOnOffFeature_On)
                                    f.FlagAddTimestamp();

                                // Prefers the frame's own start time and falls back to the time
                                // recorded before the grab.
                                _lastFrameTime = DateTime.UtcNow - (f.Info.FrameStartTime ?? _frameStart);

                                // The handler is copied so that an unsubscribe on another thread
                                // cannot null it between the check and the call. With a subscriber
                                // the frame passes to the handlers; with none it is released here.
                                var fc = FrameCaptured;
                                if (fc != null)
                                {
                                    f.CheckValid();
                                    fc(this, new FrameCapturedEventArgs() { Frame = f });
                                }
                                else
                                {
                                    f.Release();
                                }
                            }
                        }
                        finally
                        {
                            lock (_cancelLock)
                            {
                                // A cancelled frame clears the start time so progress is not
                                // reported for an exposure that was abandoned.
                                if (_frameCancel?.IsCancellationRequested == true)
                                {
                                    // Frame cancelled
                                    _frameStart = DateTime.MinValue;
                                }
                                _frameCancel = null;
                            }
                        }
                    }
                }

                // Runs only when the loop ends normally; setup failures return earlier and
                // exceptions skip it.
                TearDownGrabThrad();

                Logger.LogEnd(LogLevel.Debug);
            }
            catch (CameraDisconnectedExcpetion e)
            {
                SetExceptionData(e);
                RaiseDisconnectedEvent(e.Message);
            }
            catch (Exception ex)
            {
                SetExceptionData(ex);
                throw;
            }
            finally
            {
                FrameCapturedCount = 0;
            }
        }

        protected event EventHandler<GenericEventArgs<BufferFrame>> FrameCompleted;

        /// <summary>
        /// Perform any setup required in the grab thread
        /// </summary>
        protected abstract void SetupGrabThread();

        /// <summary>
        /// Perform any tear-down required in the grab thread
        /// </summary>
        protected abstract void TearDownGrabThrad();

        /// <summary>
        /// Grab a frame from the camera. Implementations should handle exposure or other timing for the next image
        /// </summary>
        /// <param name="token">A token used to cancel running the grab</param>
        /// <returns>A frame</returns>
        protected abstract BufferFrame GrabFrame(CancellationToken token);

        /// <summary>
        /// Grabs until a frame is due under the rate limit. startTime stays fixed for the whole
        /// call, so with a 2 s interval a frame arriving after 0.5 s is released and another grab
        /// follows, until one arrives at or after 2 s. Cameras that set ShouldHoldFrameForRateLimit
        /// instead keep the early frame and sleep until it is due. A stop or cancellation returns
        /// null.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private BufferFrame GrabFrameWithRateLimit(DateTime startTime, CancellationToken cancellationToken)
        {
            BufferFrame f = null;
            while (true)
            {
                if (IsStopSignalled())
                {
                    Logger.Info("Device stopping, returning null frame");
                    return null;
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("Capture cancelled, returning null frame");
                    return null;
                }
                // Auto-control refresh runs on the grab thread, once per attempt, subject to the
                // Periodic's interval.
                _autoControlsRefresh.RunAction();
                try
                {
                    try
                    {
                        f = GrabFrame(cancellationToken);
                        // A grab that finishes after cancellation is treated as cancelled, and its
                        // frame is released.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        f?.Release();
                        Logger.Info("Capture cancelled, returning null frame");
                        return null;
                    }
                }
                catch (Exception e)
                {
                    SetExceptionData(e);
                    throw;
                }

                if (f != null)
                {
                    // Frames whose grab did not record an exposure get the current setting in
                    // milliseconds.
                    if (f.Info != null && f.Info.ExposureMs is null)
                    {
                        var exp = ExposureMS;
                        f.Info.ExposureMs = exp;
                    }
                    BufferFactory.Instance.SetPooledBufferSize(f.BufferSize);
                }

                // If we are in live mode with an embedded live stack, the live stack doesn't block the main grab thread to process images
                // If the camera is running faster than the live stack can process, just wait for existing frames to be finished with here
                if (f != null && ShouldHoldFrameForRateLimit && LiveStackFrameStatus.LiveStackProcessingFrame)
                {
                    // Blocks until the live stack clears its processing flag, so frames are not
                    // produced faster than it consumes them.
                    WaitForLiveStackFinishedFrame();
                }


                var frameDue = GetFrameDueTime(startTime);
                var now = DateTime.UtcNow;

                if (frameDue <= now)
                    break;
                if (ShouldHoldFrameForRateLimit)
                {
                    // Polls in 50 ms steps so that a stop request ends the wait quickly.
                    while (frameDue > DateTime.UtcNow)
                    {
                        if (IsStopSignalled())
                        {
                            Logger.Info("Device stopping, returning null frame");
                            return null;
                        }
                        Thread.Sleep(50);
                    }
                    break;
                }

                // The frame came too early and the camera does not hold frames, so it is dropped
                // and the loop grabs again.
                f?.Release();
                f = null;
            }

            return f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetExceptionData(Exception e)
        {
            Logger.Warn(e, "Processing camera exception");
            e.SetCategory("Camera");
            e.SetSubCategory(DeviceTagData.DeviceEnumerator?.ProviderDescription);
            e.SetDevice(Name);
        }

        /// <summary>
        /// Spins on a shared static flag that has no timeout.
        /// </summary>
        private static void WaitForLiveStackFinishedFrame()
        {
            SpinWait.SpinUntil(() => !LiveStackFrameStatus.LiveStackProcessingFrame);
        }

        public virtual bool ShouldHoldFrameForRateLimit => false;

        /// <summary>
        /// Without a rate-limit control, MinValue makes every frame due at once.
        /// </summary>
        private DateTime GetFrameDueTime(DateTime startTime)
        {
            if (_rateLimit is null) return DateTime.MinValue;
            return startTime + TimeSpan.FromSeconds(_rateLimit.FrameInterval);
        }

        protected void SetFrameStartTime()
        {
            _frameStart = DateTime.UtcNow;
        }


        /// <summary>
        /// _isPreviewing is cleared first, so a second call returns immediately. The ROI centre is
        /// saved before anything stops, and the events are reset only after the thread has ended,
        /// so StartPreview can run again.
        /// </summary>
        public void StopPreview()
        {
            if (!_isPreviewing) return;

            _isPreviewing = false;

            SaveROICenter();

            BeginStopPreview();

            Logger.LogStart(LogLevel.Debug);
            // After disposal the handle is closed and Set would throw, so it is skipped.
            if (!_stopEvent.SafeWaitHandle.IsClosed)
            {
                _stopEvent.Set();
            }

            // Cancels the frame in progress so that a long exposure does not hold up the thread
            // join.
            SafeCancelFrame();

            if (_grabthread != null)
            {
                try
                {
                    StopGrabThread();
                }
                catch (Exception e)
                {
                    // The stop event stays set, so a thread that is still running ends when it
                    // wakes, and the caller hears that the camera stopped responding.
                    SetExceptionData(e);
                    throw;
                }
            }

            try
            {
                _stopEvent.Reset();
                _runningEvent.Reset();
            }
            catch (ObjectDisposedException e)
            {
                Logger.Warn(e, "Stopping preview");
            }
            Logger.LogEnd(LogLevel.Debug);
        }

        /// <summary>
        /// Stores the ROI centre as fractions of the maximum binned size. For example, pan 100 with
        /// width 640 and maximum width 1920 gives (100 + 320) / 1920 = 0.21875. Any failure is
        /// logged and leaves the centre null.
        /// </summary>
        private void SaveROICenter()
        {
            try
            {
                _roiCenter = null;

                if (!(_controlMap.Find(CommonPropertyIDs.Pan) is IIntPropertyControl pan)) return;
                if (!(_controlMap.Find(CommonPropertyIDs.Tilt) is IIntPropertyControl tilt)) return;

                if (_resolutionControl.IsConsistentPanTilt(pan, tilt))
                {
                    var maxSize = _resolutionControl.GetMaxBinnedSize();
                    var size = _resolutionControl.GetSize();

                    var xc = (pan.Value + size.Width / 2f) / maxSize.Width;
                    var yc = (tilt.Value + size.Height / 2f) / maxSize.Height;

                    _roiCenter = new PointF(xc, yc);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Saving Pan/Tilt center position before camera preview restart");
            }
        }

        /// <summary>
        /// Turns the saved fractions back into pan and tilt for the current size. For example,
        /// 0.21875 × 1920 − 640/2 = 100. The result is then clamped to the control limits and
        /// rounded down to the step, so 101 with step 2 becomes 100. An inconsistent ROI or no
        /// saved centre clears the stored value.
        /// </summary>
        private void RestoreROICenter()
        {
            try
            {
                if (!(_controlMap.Find(CommonPropertyIDs.Pan) is IIntPropertyControl pan)) return;
                if (!(_controlMap.Find(CommonPropertyIDs.Tilt) is IIntPropertyControl tilt)) return;
                // Reads the current values, because the resolution may have changed while preview
                // was stopped.
                pan.Refresh();
                tilt.Refresh();

                if (_resolutionControl.IsConsistentPanTilt(pan, tilt) && _roiCenter.HasValue)
                {
                    var maxSize = _resolutionControl.GetMaxBinnedSize();
                    var size = _resolutionControl.GetSize();

                    int x = (int)(_roiCenter.Value.X * maxSize.Width - size.Width / 2);
                    int y = (int)(_roiCenter.Value.Y * maxSize.Height - size.Height / 2);

                    // Enforce the camera limits, just in case the restored ROI doesn't fit in the maximum possible image size
                    x = x.EnforceRange(pan.Minimum, pan.Maximum);
                    y = y.EnforceRange(tilt.Minimum, tilt.Maximum);

                    // Manually enforce step constraint for pan/tilt because the SDK completely ignores this, can be off-by-one if the camera is not on a bayer origin boundary
                    if (pan.Step > 1) x -= x % pan.Step;
                    if (tilt.Step > 1) y -= y % tilt.Step;

                    pan.Value = x;
                    tilt.Value = y;
                }
                else
                {
                    _roiCenter = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Restoring Pan/Tilt center position after camera preview restart");
            }
        }

        /// <summary>
        /// Joins in 1 ms slices and pumps UI events between them, so the UI stays responsive while
        /// the grab thread ends. The total wait is MillisecondsTimeout plus 10 s, after which a
        /// CameraException is thrown.
        /// </summary>
        private void StopGrabThread()
        {
            int mstimeout = MillisecondsTimeout();
            const int extraWaitMs = 10000;
            var maxTimeout = TimeSpan.FromMilliseconds(mstimeout + extraWaitMs);
            var expire = DateTime.UtcNow + maxTimeout;

            while (DateTime.UtcNow < expire)
            {
                if (_grabthread.Join(1))
                    return;
                UIBase.DoWindowsEvents();
            }

            Logger.Warn($"Grab thread did not stop within {mstimeout}ms, giving up waiting");
            try
            {
                // Thrown and caught here so that the exception carries a stack trace before it is
                // tagged and rethrown.
                throw new CameraException($"Your camera may have stopped responding. RenreVia tried to close the camera and waited {(int)maxTimeout.TotalSeconds} seconds, but got no response. ");
            }
            catch (Exception ex)
            {
                SetExceptionData(ex);
                throw;
            }
        }

        protected virtual void BeginStopPreview()
        {
            // Default does nothing
        }

        /// <summary>
        /// Base wait of 1.5 × exposure in seconds plus 4 s, capped at 10 s. For example, 2 s gives
        /// 3000 + 4000 = 7000 ms, and 5 s gives 11500, capped to 10000.
        /// </summary>
        private int MillisecondsTimeout()
        {
            var result = (int)(_exposure * 1500) + 4000;
            return Math.Max(0, Math.Min(result, 10000));
        }

        /// <summary>
        /// Returns immediately if already previewing. It needs GetControls to have run, because it
        /// reads the colour and exposure controls. It blocks on the calling thread, pumping UI
        /// events, until the grab thread signals that setup has finished. A setup failure surfaces
        /// as a CameraException.
        /// </summary>
        public void StartPreview()
        {
            try
            {
                if (_isPreviewing) return;

                BeginStartPreview();

                _colourSpaceInfo = new ColourSpaceInfo(_colourControl.GetCurrentColourSpace());

                // When previewing by default we use the auto format
                if (_outputFormatChooser != null && RenreVia.Properties.Settings.Default.DefaultToAutoOutputFormat && _firstPreview)
                {
                    _outputFormatChooser.Automatic = true;
                }

                // Re-applies the current exposure so that _exposure and the output format match
                // the control before grabbing.
                SetExposure(_exposureControl);

                Logger.LogStart(LogLevel.Debug);
                _grabthread = new Thread(GrabThreadProc)
                {
                    Name = "Grab Thread",
                    IsBackground = true
                };
                _grabthread.Start();
                _startException = null;

                while (true)
                {
                    try
                    {
                        // Waits in 1 ms slices so that UI events can be pumped between checks.
                        if (_runningEvent.WaitOne(1))
                            break;
                    }
                    catch (ObjectDisposedException)
                    {
                        // Race condition with disconnect message
                        Logger.Warn("Canera seems to have disconnected during startup");
                        // Returns without setting _isPreviewing, so a later StartPreview starts a
                        // new thread.
                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, "Waiting for camera to start running.");
                        throw new CameraException("Camera failed to start", e);
                    }
                    UIBase.DoWindowsEvents();
                }

                if (_startException != null)
                {
                    throw new CameraException("Camera failed to start", _startException);
                }

                // Runs after setup, so the camera's pan and tilt limits reflect the newly started
                // stream.
                RestoreROICenter();

                _isPreviewing = true;
                _firstPreview = false;

                Logger.LogEnd(LogLevel.Debug);
            }
            catch (Exception e)
            {
                SetExceptionData(e);
                throw;
            }
        }

        protected virtual void BeginStartPreview()
        {
            // Default does nothing
        }

        protected virtual void OnNotificationMessage(NotificationEventArgs e)
        {
            NotificationMessage?.Invoke(this, e);
        }

        /// <summary>
        /// True only while the grab thread exists and has not finished.
        /// </summary>
        public bool IsRunning => _grabthread?.IsAlive ?? false;
        public virtual bool CanRunLiveMode => true;

        /// <summary>
        /// The PersistedBool keyed by messageId decides whether the message is shown; its "Don't
        /// show again" button sets it to false so that later calls skip the message.
        /// </summary>
        protected void SendNotification(NotificationMessage message, string messageId)
        {
            var showMessage = new PersistedBool(messageId, true);
            if (showMessage.Value)
            {
                message.Button1 = new NotificationButton("Don't show again", () => { showMessage.Value = false; });
                OnNotificationMessage(new NotificationEventArgs(message));
            }
        }
    }
}
