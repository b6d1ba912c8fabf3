/*
 * Turns frames delivered by the current camera into preview images and, while a capture runs, into
 * a queue of frames for the capture file writer. The device's FrameCaptured handler parks each
 * frame in a one-slot mailbox and signals the process thread. That thread attaches dark and flat
 * frames and preprocessing settings, runs the optional frame processor, and passes the result to
 * the single-slot preview image that GetPreviewFrame takes and to the capture queue. A separate
 * write thread, started by OnStartCapture and drained and joined by BeforeStopCapture, resolves
 * each queued frame's filter state and then writes or drops it. GetControls must run before Start,
 * because it creates the controls that Start and the process thread read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.Base.Memory;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base

{
    /// <summary>
    /// Implements IImageProvider over a camera proxy, with work split between the device's
    /// FrameCaptured callback, the Image Process Thread and, during a capture, the Capture Write
    /// Thread.
    /// </summary>
    public class BaseImageProvider : IImageProvider, IDisposable
    {
        /// <summary>
        /// Guards _latestImage, _previousImage and _disposed, which the process thread,
        /// GetPreviewFrame, LiveView and Dispose all touch.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Newest processed frame not yet taken for preview; DispatchFrameForPreview fills it only
        /// when it is empty, and GetFrameToReturn hands it out and clears it.
        /// </summary>
        private FrameReference _latestImage;
        /// <summary>
        /// Last frame handed out, kept in still, long-exposure or virtual-camera modes so that a
        /// later preview request with no new frame can return it again.
        /// </summary>
        private FrameReference _previousImage;               
        private Thread _writeThread;
        /// <summary>
        /// Frames waiting for the write thread; recreated by each OnStartCapture and bounded by the
        /// buffer pool size in QueueCapturedFrame.
        /// </summary>
        private ConcurrentQueue<FrameReference> _queuedFrames;
        /// <summary>
        /// Counts frames lost anywhere in the pipeline during the current capture: replaced pending
        /// frames, paused or full-queue rejects, and frames the write thread discards.
        /// </summary>
        private int _droppedFromWriteQueue;
        /// <summary>
        /// The write thread keeps running while this is true; clearing it makes the thread dispose
        /// any remaining queued frames and exit once the queue is empty.
        /// </summary>
        private volatile bool _writeFrames;
        /// <summary>
        /// The process thread enqueues frames for capture only while this is true.
        /// </summary>
        private volatile bool _queueFrames;
        /// <summary>
        /// Set by the device callback for each new pending frame; it is auto-reset, so a burst of
        /// deliveries wakes the process thread once and it finds only the newest frame.
        /// </summary>
        private readonly AutoResetEvent _frameReadyEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by Stop; the process thread polls it without blocking after every wait.
        /// </summary>
        private readonly AutoResetEvent _shutdownProcessEvent = new AutoResetEvent(false);
        /// <summary>
        /// Frames processed, plus frames replaced before processing, since the last ResetCounts.
        /// </summary>
        private int _frameCount;
        /// <summary>
        /// Snapshots taken by BeforeStopCapture at the end of a capture; the FrameCount and
        /// BadFrameCount getters each return their snapshot once and then clear it.
        /// </summary>
        private int _totalFramesCaptured;
        private int _totalFramesDropped;
        private IFrameProcessor _frameProcessor;
        private PropertyControls.DarkSelectionControl _darkSelectionControl;
        private IColourSpaceControl _colourspace;
        /// <summary>
        /// One-slot mailbox between the device callback and the process thread, guarded by
        /// _frameLock.
        /// </summary>
        private BufferFrame _pendingFrame;
        private readonly object _frameLock = new object();
        private Thread _processThread;
        private PropertyControls.FlatSelectionControl _flatSelectionControl;
        private ImageProviderStatus _status = ImageProviderStatus.Stopped;
        private readonly RateMeasure _rateMeasure = new RateMeasure("Frame Process Thread");
        /// <summary>
        /// Device bad-frame count at the start of a capture, subtracted so that BadFrameCount
        /// reports only this capture's losses.
        /// </summary>
        private int _droppedFrameOffset;
        private bool _disposed;
        private double _lineSuppresionThreshold;
        private LineSuppressionControl _lineSuppressionControl;
        private PlanetaryStabilizationControl _planetaryStabilization;
        /// <summary>
        /// Maximum number of frames to write; int.MaxValue when OnStartCapture gets no limit.
        /// </summary>
        private int _captureFrameLimit;
        public Interfaces.ICaptureFileWriter CaptureWriter { get; set; }
        /// <summary>
        /// Counts successful writes and is compared with _captureFrameLimit; cleared by
        /// ResetCounts.
        /// </summary>
        public int CapturedFrameCount { get; private set; }

        public event EventHandler<DrainWriteQueueEventArgs> DrainingWriteQueue;
        public event EventHandler<NotificationEventArgs> NotificationMessage;
        public event EventHandler<FrameCapturedEventArgs> FrameCaptured;

        public IFrameProcessor FrameProcessor
        {
            get => _frameProcessor;
            set
            {
                // Moves the ImageUpdateRequest subscription from the old processor to the new one,
                // so only the current processor can trigger ImageUpdateEvent.
                if (_frameProcessor != null)
                {
                    _frameProcessor.ImageUpdateRequest -= FrameProcessorOnImageUpdateRequest;
                }

                _frameProcessor = value;
                if (_frameProcessor != null)
                {
                    _frameProcessor.ImageUpdateRequest += FrameProcessorOnImageUpdateRequest;
                }
            }
        }

        private void FrameProcessorOnImageUpdateRequest(object sender, EventArgs eventArgs)
        {
            Logger.Verbose(VerboseType.General, ()=>"FrameProcessor update request received at the ImageProvider - passing on ImageUpdateEvent");
            // Forwarded with null event args, so subscribers must not rely on the args.
            ImageUpdateEvent?.Invoke(this, null);
        }

        public AdditionalStatus AdditionalStats => CurrentDevice?.AdditionalStatus;

        public int FrameCount
        {
            get
            {
                try
                {
                    // After a capture the snapshot wins; otherwise the result is the live
                    // processed count minus drops. Example: BeforeStopCapture with 100 processed
                    // and 5 dropped stores 95. The next read returns 95 and clears the snapshot. A
                    // later read recomputes from the live counters, where drops were reset to 0,
                    // giving 100.
                    return _totalFramesCaptured > 0 ? _totalFramesCaptured : _frameCount - _droppedFromWriteQueue;
                }
                finally
                {
                    // The finally block runs after the return value is computed, so each snapshot
                    // is reported exactly once.
                    _totalFramesCaptured = 0;
                }
            }
        }

        public int BadFrameCount
        {
            get
            {
                try
                {
                    if (_totalFramesDropped > 0) { return _totalFramesDropped; }
                    // The lifted arithmetic is null when there is no device, so ?? yields 0.
                    // Example: the device reported 12 bad frames at capture start and now reports
                    // 15, with 3 queue drops: 15 + 3 - 12 = 6.
                    return CurrentDevice?.BadFrameCount + _droppedFromWriteQueue - _droppedFrameOffset ?? 0;

                }
                finally
                {
                    _totalFramesDropped = 0;
                }
            }
        }

        private ICameraProxy _currentDevice;

        public ICameraProxy CurrentDevice
        {
            get => _currentDevice;
            set
            {
                // Assigning the same instance is ignored, which also avoids a repeated log entry.
                if (ReferenceEquals(_currentDevice, value))
                {
                    return;
                }
                Logger.Info($"Setting ImageProvider CurrentDevice to {value}");
                _currentDevice = value;
            }
        }

        public string GetLastErrorMessage()
        {
            // Always null; no error text is kept.
            return null;
        }

        public void OnStartCapture(IColourSpace colourSpaceControl,
            Size sz,
            int? frameCountLimit)
        {
            Logger.LogStart();
            // A null limit becomes int.MaxValue, so the limit check in RunWriteThread only
            // triggers after int.MaxValue writes.
            _captureFrameLimit = frameCountLimit ?? int.MaxValue;
            _queuedFrames = new ConcurrentQueue<FrameReference>();
            _writeThread = new Thread(CaptureWriteThreadProc) { IsBackground = true, Name = "Capture Write Thread" };
            _droppedFromWriteQueue = 0;
            // Both flags are set before the thread starts. With _writeFrames still false, the
            // thread would see an empty queue and exit at once.
            _writeFrames = true;
            _queueFrames = true;
            _writeThread.Start();
            // Requires CurrentDevice to be set; its present bad-frame count becomes the zero point
            // for BadFrameCount.
            _droppedFrameOffset = CurrentDevice.BadFrameCount;
            Logger.LogEnd();
        }

        /// <summary>
        /// Does nothing; the stop work happens in BeforeStopCapture.
        /// </summary>
        public void OnStopCapture()
        { }    

        public void BeforeStopCapture()
        {
            Logger.LogStart();
            // Stopping the feed first means the loop below only ever sees the queue shrink.
            _queueFrames = false;
            //Because we might be falling behind, we need to finish processing all frames.
            var lastQueueSize = -1;
            bool first = true;
            // Polls every 10 ms while pumping UI events, so the UI stays responsive. Progress is
            // raised on the first observed count and then whenever the count changes to a multiple
            // of 5, e.g. at 37, then 35, 30 and so on.
            while (_queuedFrames != null)
            {
                var fc = _queuedFrames.Count;
                if (fc <= 0) { break; }
                if (fc != lastQueueSize)
                {
                    // The CancelFunc passed out here clears _writeFrames, after which the write
                    // thread disposes the rest as drops, so the queue empties quickly.
                    if (first || fc % 5 == 0)
                    {
                        first = false;
                        //Bulk of processing is done, pop a progress indicator
                        DrainingWriteQueue?.Invoke(this, new DrainWriteQueueEventArgs
                        {
                            FramesToWrite = _queuedFrames.Count,
                            CancelFunc = () => _writeFrames = false
                        });
                    }
                }
                lastQueueSize = fc;
                Thread.Sleep(10);
                UIBase.DoWindowsEvents();
            }
            // The write thread now exits as soon as it finds the queue empty. Totals are
            // snapshotted before the drop counter is reset below.
            _writeFrames = false;
            _totalFramesCaptured = _frameCount - _droppedFromWriteQueue;
            _totalFramesDropped = (CurrentDevice?.BadFrameCount ?? 0) + _droppedFromWriteQueue;
            if (_writeThread != null)
            {
                // Join waits for the writer to finish its last frame and call
                // CaptureThreadClosing.
                _writeThread.Join();
                _writeThread = null;
            }
            _droppedFromWriteQueue = 0;
            Logger.LogEnd();
        }
        
        public void CaptureWriteThreadProc()
        {
            UISyncLockout.LockoutThread();
            // Read once up front, so CaptureThreadClosing goes to the writer that was in place
            // when the thread began, even if CaptureWriter is replaced meanwhile.
            var writer = CaptureWriter;
            RunWriteThread();
            writer?.CaptureThreadClosing();
        }
        
        private void RunWriteThread()
        {
            // Last resolved filter decision, applied to frames marked AsPrevious. Because it
            // starts as AsPrevious, such frames arriving before any decision fall to the default
            // branch and are dropped.
            var filterState = FilterState.AsPrevious;
            // Start and end logging is skipped when the writer is a NullCaptureFileWriter.
            bool isNullWriter = IsNullWriter();
            if (!isNullWriter) { Logger.LogStart(); }
            var keepCapturing = true;
            while (true)
            {
                // Waits briefly for a frame; a null result lets the loop notice that writing has
                // been switched off or the device removed.
                var frame = _queuedFrames.WaitFor(1);
                var device = CurrentDevice;
                if (frame == null)
                {
                    // The thread exits only when the queue is momentarily empty, so frames queued
                    // before writing was switched off are still taken and accounted for.
                    if (device == null) { Logger.LogEnd("Current Device is null"); return;}
                    if (!_writeFrames)
                    {
                        if (!IsNullWriter()) {Logger.LogEnd("WriteFrames is false");}
                        return;
                    }
                    continue;
                }
                // When writing is cancelled or the device is gone, remaining frames are disposed
                // and counted as drops instead of written.
                if (device == null || !_writeFrames)
                {
                    frame.Dispose();
                    _droppedFromWriteQueue += 1;
                    DroppedFrameLogger.Count(DroppedFrameType.WritingFinished);
                    continue;
                }
                var writer = CaptureWriter;
                // keepCapturing goes false after the frame limit or a write failure; later frames
                // then fall through to the disposal at the bottom.
                if (writer != null && keepCapturing)
                {

                    // Pending means the process thread has not yet decided whether to keep this
                    // frame, so the loop waits up to one second for a decision.
                    if (frame.Frame.FilterState == FilterState.Pending)
                    {
                        // Can happen if we are at high frame rates (we get a frame, start processing, but
                        // the next frame arrives before it is finished
                        if (!SpinWait.SpinUntil(() => frame.Frame.FilterState != FilterState.Pending, 1000))
                        {
                            frame.Frame.FilterState = FilterState.DiscardFrame; // We're never going to get a value for this
                        }
                    }

                    // Resolves AsPrevious to the last decision. Example: CaptureFrame, AsPrevious,
                    // AsPrevious writes all three frames, while DiscardFrame, AsPrevious drops
                    // both.
                    FilterState fs = frame.Frame.FilterState == FilterState.AsPrevious ? filterState : frame.Frame.FilterState;
                    filterState = fs; // Store this as AsPrevious for future frames if necessary
                                       
                    switch (fs)
                    {
                        case FilterState.CaptureFrame:

                            {
                                try
                                {
                                    // On this path the frame is passed to WriteFrame and is not
                                    // disposed before the loop moves on.
                                    writer.WriteFrame(frame);
                                    ++CapturedFrameCount;
                                    // Example: with a limit of 100, the 100th successful write
                                    // clears keepCapturing, and frame 101 is disposed at the
                                    // bottom without being counted as dropped.
                                    if (CapturedFrameCount >= _captureFrameLimit)
                                    {
                                        keepCapturing = false;
                                    }
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    // The filename is read first so the notification can name the
                                    // file.
                                    var filename = writer.FileNameProvider.GetLastOutputFilename();
                                    Logger.Error(ex,"Writing frame");
                                    keepCapturing = false;
                                    frame.Frame.IgnoreDestructorCleanup();
                                    // A failure before anything was written, or any exception that
                                    // ShouldReport flags, is rethrown and ends the write thread.
                                    // Other failures stop writing and raise a user notification
                                    // instead.
                                    if (writer.BeforeFirstFrameWritten) { throw; }
                                    if (ex.AllExceptions().Any(x => x.ShouldReport())) { throw; }
                                    OnNotificationMessage(new NotificationEventArgs(new NotificationMessage(
                                            "RenreVia could not write to the capture file - no more frames will be written. Check disk space, permissions and AntiVirus. The capture file name was " + filename,
                                            NotificationStatus.Error, true)));
                                    continue;
                                }
                            }
                        // DiscardFrame and any other non-capture state, including an AsPrevious
                        // that has not been resolved yet, drop the frame.
                        default:
                            {
                                frame.Dispose();
                                _droppedFromWriteQueue += 1;
                                DroppedFrameLogger.Count(DroppedFrameType.FilterCaptureReject);
                                continue;
                            }
                    }
                }
                // A drop is counted only while under the limit, so frames arriving after the limit
                // was reached are not reported as lost.
                if (CapturedFrameCount < _captureFrameLimit)
                {
                    _droppedFromWriteQueue += 1;
                    DroppedFrameLogger.Count(DroppedFrameType.NoLongerCapturing);
                }
                frame.Dispose();
            }
        }
        
        private bool IsNullWriter()
        {
            return CaptureWriter is NullCaptureFileWriter;
        }

        /// <summary>
        /// Returns a frame reference the caller now holds, or null when there is no device or no
        /// frame. Runs under _lock, so it cannot race DispatchFrameForPreview or a LiveView switch.
        /// </summary>
        public FrameReference GetPreviewFrame(Func<string> getCameraSettings, bool toTransform, bool requireNewFrame)
        {
            var currentDevice = CurrentDevice;
            if (currentDevice == null)
            {
                return null;
            }

            lock (_lock)
            {
                var frameToReturn = GetFrameToReturn(requireNewFrame);
                // Still mode, exposures of one second or more, and virtual cameras keep the frame
                // handed out in _previousImage, so a repeat request without a new frame can return
                // it.
                if (currentDevice.GetExposureMs() >= 1000 || !LiveView || currentDevice.IsVirtualCamera)
                {
                    //We don't hold onto the immediately previous image if we're using a stock frame processor since then the 
                    //processor itself can drive UI updates with a processed image.
                    if (frameToReturn != null && !_disposed && FrameProcessor == null)
                    {
                        // With toTransform an independent clone is kept; otherwise a second
                        // reference to the same frame is kept.
                        if (toTransform)
                        {
                            _previousImage = FrameReference.Attach(frameToReturn.Frame.Clone());
                            _previousImage.Frame.CheckValid();
                        }
                        else
                        {
                            _previousImage = new FrameReference(frameToReturn.Frame);
                        }
                        if (!currentDevice.ControlValuesRequireUIThread)
                        {
                            // Settings already on the frame win; the callback is only consulted
                            // when the device can read its controls off the UI thread.
                            _previousImage.Frame.FrameSettings = frameToReturn.Frame.FrameSettings ?? getCameraSettings?.Invoke();
                        }
                    }
                }
                // A reference without a frame is treated as an error rather than returned.
                if (frameToReturn != null && frameToReturn.Frame == null)
                {
                    throw new InvalidOperationException();
                }
                return frameToReturn;
            }
        }

        /// <summary>
        /// Picks, in order: the newest undelivered frame, a frame re-fetched from the frame
        /// processor, or the retained previous frame. Each cached field is cleared as its reference
        /// is handed out, so the caller holds the returned reference and the cache no longer does.
        /// </summary>
        private FrameReference GetFrameToReturn(bool requireNewFrame)
        {
            if (_latestImage != null)
            {
                // A fresh frame supersedes the retained one, which is disposed.
                _previousImage?.Dispose();
                _previousImage = null;
                _latestImage.Frame.CheckValid();
                var res = _latestImage;
                _latestImage = null;
                return res;
            }

            if (FrameProcessor != null)
            {
                // With a processor, its last output is re-fetched instead of a retained copy;
                // GetPreviewFrame does not retain frames in that case.
                var processed = FrameProcessor.ReGetFrame(true);
                return processed != null ? FrameReference.Attach(processed) : null;
            }
            var prev = _previousImage;
            _previousImage = null;
            prev?.Frame?.CheckValid();
            return prev;
        }

        /// <summary>
        /// Discards the undelivered preview frame and always reports true.
        /// </summary>
        public bool ReleaseImage()
        {
            lock (_lock)
            {
                _latestImage?.Dispose();
                _latestImage = null;
            }
            return true;
        }

        public event EventHandler ImageReadyEvent;
        
        public event EventHandler ImageUpdateEvent;
        
        public event EventHandler GrabbingStartedEvent;

        public event EventHandler GrabbingStoppedEvent;

        public event EventHandler DeviceRemovedEvent;

        public void Stop()
        {
            // Repeat calls while stopped are ignored; the status moves to Stopping before any work
            // starts.
            if (_status == ImageProviderStatus.Stopped) { return; }
            _status = ImageProviderStatus.Stopping;
            Logger.LogStart();
            Logger.Info($"Stopping preview, {_frameCount} frames processed, {_totalFramesDropped} frames dropped");
            var device = CurrentDevice;
            if (device != null)
            {
                device.StopPreview();
                // Unsubscribing stops further deliveries from reaching the pending slot.
                device.FrameCaptured -= CurrentDeviceOnFrameCaptured;
            }
            if (_processThread != null && _processThread.IsAlive)
            {
                // The process thread sees the event after its current 10 ms wait or current frame.
                // UI events are pumped during the busy-wait so the calling UI thread is not
                // frozen.
                _shutdownProcessEvent?.Set();
                while (_processThread != null && _processThread.IsAlive)
                {
                    UIBase.DoWindowsEvents();
                }
                _processThread = null;
            }

            // Releases any frame still parked in the mailbox, which the exited process thread will
            // no longer take.
            DropPendingFrame();

            GrabbingStoppedEvent?.Invoke(this, null);
            Logger.LogEnd();
            _status = ImageProviderStatus.Stopped;
        }

        private void DropPendingFrame()
        {
            lock (_frameLock)
            {
                _pendingFrame?.Release();
                _pendingFrame = null;
            }
        }

        public void Close()
        {
            // Without a device there is nothing to stop or dispose, so even Stop is skipped.
            if (CurrentDevice == null) { return;}
            Logger.LogStart();
            Stop();
            CurrentDevice?.Dispose();
            CurrentDevice = null;
            Logger.LogEnd();
        }

        public void Start()
        {
            _status = ImageProviderStatus.Starting;
            Logger.LogStart();
            // Clears a stale pending frame from a previous run before new frames arrive.
            DropPendingFrame();
            var currentDevice = CurrentDevice;
            if (currentDevice == null) { throw new InvalidOperationException("CurrentDevice is null when starting camera. Has the camera been disconnected?");}
            // Subscribing before StartPreview ensures the first frames reach the mailbox.
            currentDevice.FrameCaptured += CurrentDeviceOnFrameCaptured;
            currentDevice.StartPreview();
            GrabbingStartedEvent?.Invoke(this, null);
            _processThread = new Thread(ProcessThreadProc) { IsBackground = true, Name = "Image Process Thread" };
            _processThread.Start();
            // These controls are created by GetControls, which must have run before Start.
            _darkSelectionControl.ReloadFrame();
            _flatSelectionControl.ReloadFrame();
            // Stabilisation is offered only in live view with an 8-bit colour space.
            var showPlanetaryControl = LiveView && _colourspace.BitDepth == 8;
            _planetaryStabilization.SetEnabled(showPlanetaryControl);
            Logger.LogEnd();
            _status = ImageProviderStatus.Started;
        }

        private void ProcessThreadProc()
        {
            UISyncLockout.LockoutThread();
            // Each pass waits up to 10 ms for a frame, takes whatever is parked, and then checks
            // for shutdown. The loop therefore runs at least once and exits only between frames.
            do
            {

                if (WaitForFrameReady())
                {
                    BufferFrame toProcess;
                    lock (_frameLock)
                    {
                        toProcess = _pendingFrame;
                        _pendingFrame = null;
                    }

                    // toProcess can be null, for example after DropPendingFrame cleared the slot;
                    // ProcessFrame ignores null.
                    toProcess?.CheckValid();
                    _rateMeasure.Tick();
                    ProcessFrame(toProcess);
                }
            } while (!IsShutdownRequested());
        }

        private bool IsShutdownRequested()
        {
            try
            {
                // A zero timeout polls without blocking, and a successful wait also resets the
                // auto-reset event. A disposed event counts as a shutdown request.
                return _shutdownProcessEvent.WaitOne(0);
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        private bool WaitForFrameReady()
        {
            try
            {
                // A disposed event is treated as no frame, so the loop moves on to
                // IsShutdownRequested, which then reports shutdown.
                return _frameReadyEvent.WaitOne(10);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public virtual FrameProgress FramePercentComplete => CurrentDevice?.FramePercentComplete;

        /// <summary>
        /// Called when LiveView changes; OnStartCapture does not call it.
        /// </summary>
        public void ResetCounts()
        {
            _frameCount = 0;
            _droppedFromWriteQueue = 0;
            _totalFramesCaptured = 0;
            _totalFramesDropped = 0;
            CapturedFrameCount = 0;
        }
        
        public bool SupportsStillCameraMode => CurrentDevice?.CanRunStillMode ?? false;
        public bool SupportsLiveMode => CurrentDevice?.CanRunLiveMode ?? false;

        public bool NeedsRestartToChangeStillMode => CurrentDevice?.NeedsRestartToChangeStillMode ?? false;
        
        public bool LiveView
        {
            // Without a device the view reports still mode and ignores changes.
            get => CurrentDevice?.LiveMode ?? false;
            set
            {
                if (CurrentDevice == null) { return;}
                if (CurrentDevice.LiveMode != value)
                {
                    // Cached frames are discarded under _lock, so a frame from the old mode is not
                    // shown after the switch.
                    lock (_lock)
                    {
                        _latestImage?.Dispose();
                        _previousImage?.Dispose();
                        _latestImage = null;
                        _previousImage = null;
                    }
                    CurrentDevice.LiveMode = value;
                    ResetCounts();
                }
            }
        }

        public async Task<BufferFrame> CaptureStillFrame(CancellationToken token)
        {
            // Single frames can only be captured in still mode.
            if (LiveView) { throw new InvalidOperationException("Cannot capture single frames in live view mode"); }
            //Can't use "using" here, as we don't free the BufferFrame - the caller is responsible for that
            return await CurrentDevice.CaptureStillFrame(token);
        }

        public bool IsPaused { get; set; }

        /// <summary>
        /// Runs on whatever thread the device raises FrameCaptured on. A frame still waiting in the
        /// slot is replaced: the old one is released, counted as dropped and added to _frameCount,
        /// so processed totals include it. Delivering the same instance twice throws.
        /// </summary>
        private void CurrentDeviceOnFrameCaptured(object sender, FrameCapturedEventArgs eventArgs)
        {
            BufferFrame toProcess;
            lock (_frameLock)
            {
                toProcess = eventArgs.Frame;
                toProcess.CheckValid();
                if (_pendingFrame != null)
                {
                    if (ReferenceEquals(_pendingFrame, toProcess))
                    {
                        throw new InvalidOperationException("Frame delivered twice");
                    }
                    _droppedFromWriteQueue += 1;
                    DroppedFrameLogger.Count(DroppedFrameType.PreviousFrameNotProcessed);
                    _frameCount += 1;
                    _pendingFrame?.Release();
                }

                _pendingFrame = toProcess;
                _pendingFrame?.CheckValid();
                // Set on every delivery; several sets before the process thread wakes collapse
                // into one wake-up, which matches the single slot.
                _frameReadyEvent.Set();
            }
        }


        /// <summary>
        /// Runs on the process thread for each frame taken from the mailbox. It marks the frame
        /// Pending when filtering, raises FrameCaptured, and attaches dark, flat and preprocessing
        /// settings. It then feeds the capture and preview paths and releases the frame.
        /// </summary>
        private void ProcessFrame(BufferFrame frame)
        {
            if (frame == null)
            {
                return;
            }
            frame.CheckValid();

            // Set like this early, in case the preview processing would be slow enough that we started another frame before it is done.

            if (FilteringFramesInTransform) { frame.FilterState = FilterState.Pending; }
            OnFrameCaptured(new FrameCapturedEventArgs { Frame = frame });

            // The dark reference is disposed after attaching; GetDarkFrame returns either the
            // selection control's own reference or a new reference to a cropped copy.
            var darkFrame = GetDarkFrame(frame);
            if (darkFrame != null)
            {
                using (darkFrame)
                {
                    var bufferFrame = (BufferFrame)darkFrame.Frame;
                    // Checked again because a cropped dark must still match the frame's pixel
                    // count and bit depth.
                    if ( bufferFrame != null && IsCompatibleDark(frame, bufferFrame))
                    {
                        frame.AttachDark(bufferFrame);
                    }
                }
            }

            // Current control values are set on this frame before any processing is applied.
            frame.SetStabilization(_planetaryStabilization.Enabled && _planetaryStabilization.IsOn);
            frame.SetLineSuppresion(_lineSuppressionControl.Value, _lineSuppresionThreshold);
            frame.SetBackgroundSubtraction(_backgroundSubtractionControl.GetMode());

            var flatFrame = GetFlatFrame(frame);
            // GetFlatFrame's crop path returns a flat without rechecking it, so compatibility is
            // confirmed here before attaching.
            if (flatFrame != null && flatFrame.CompatibleWith(frame))
            {
                frame.AttachFlat(flatFrame);
            }

            // The clone is taken before ApplyProcessing, so the capture copy and the preview copy
            // are processed separately, and the frame processor only sees the clone.
            if (FrameProcessor != null && _queueFrames)
            {
                var clonedFrame = frame.Clone();

                frame.ApplyProcessing();
                DispatchFrameForCapture(frame);

                // Now we've taken copies for recording, release the original, as the processing is done
                frame.Release();

                // Now assign back to the main frame object for rendering purposes
                frame = clonedFrame;
            }
            frame.CheckValid();
            // The processor may return a different frame object, which replaces frame for the rest
            // of this method.
            frame = RunFrameProcessor(frame);

            frame.ApplyProcessing();
            frame.CheckValid();
            
            // Precedence makes this (_queueFrames && !IsPaused) || !LiveView: frames are frozen
            // during an unpaused capture, and always in still mode.
            if (_queueFrames && !IsPaused || !LiveView)
            {
                frame.MarkImmutable();
            }

            DispatchFrameForPreview(frame);
            // Without a processor the same frame goes to both preview and capture; with one, the
            // capture copy was already queued above.
            if (FrameProcessor == null)
            {
                DispatchFrameForCapture(frame);
            }
            // Counts the frame as processed, releases this method's hold on it, and reports to the
            // device that processing has finished.
            _frameCount += 1;
            frame.Release();
            CurrentDevice?.FrameProcessed();
        }

        private BufferFrame RunFrameProcessor(BufferFrame frame)
        {
            var processor = FrameProcessor;
            if (processor == null)
            {
                return frame;
            }
            var sw = Stopwatch.StartNew();
            frame = (BufferFrame)processor.ProcessFrame(frame);
            var elapsed = sw.ElapsedMilliseconds;
            // Logs timing for roughly one frame in 200, when FrameCount modulo 200 is 1, e.g. 1,
            // 201, 401.
            if (FrameCount % 200 == 1)
            {
                Logger.Debug($"{processor} processed frame in {elapsed}ms");
            }
            return frame;
        }

        /// <summary>
        /// Returns the selected flat unchanged when it matches the frame. If the flat was taken at
        /// full binned size and the frame is a sub-region, it returns a crop of it; otherwise it
        /// returns null.
        /// </summary>
        private FlatFrame GetFlatFrame(BufferFrame bufferFrame)
        {
            var flatFrame = _flatSelectionControl.GetFlatFrame();
            if (flatFrame == null)
            {
                return null;
            }
            if (flatFrame.CompatibleWith(bufferFrame))
            {
                return flatFrame;
            }
            var maxBinnedSize = _resoltionControl.GetMaxBinnedSize();
            if (flatFrame.CompatibleWith(maxBinnedSize, bufferFrame.Info.ColorPlanes))
            {
                if (_panControl == null || _tiltControl == null)
                {
                    //Cannot use cropped or ROI frame if we can't see how much the camera was cropped
                    return null;
                }
                // Pan's maximum is the horizontal slack for the ROI, so full width minus it must
                // equal the frame width. Example: full width 1920, pan maximum 640 and frame width
                // 1280 pass, and the crop starts at the current pan value.
                if (maxBinnedSize.Width - _panControl.Maximum != bufferFrame.Info.Width)
                {
                    //ROI frame width is not compatible
                    return null;
                }
                if (maxBinnedSize.Height - _tiltControl.Maximum != bufferFrame.Info.Height)
                {
                    //ROI frame height is not compatible
                    return null;
                }
                // The crop origin is the current pan and tilt values, and its size is the frame's.
                return flatFrame.CutROI(new Rectangle(_panControl.Value, _tiltControl.Value,
                    bufferFrame.Info.Width, bufferFrame.Info.Height));
            }
            //Nothing compatible!
            return null;
        }

        /// <summary>
        /// When the dark is compatible, the selection control's reference is returned directly and
        /// the caller disposes it. Otherwise that reference is disposed here, and either a cropped
        /// copy in a new reference or null is returned.
        /// </summary>
        private FrameReference GetDarkFrame(BufferFrame bufferFrame)
        {
            var darkFrame = _darkSelectionControl.GetFrameReference();
            if (darkFrame == null)
            {
                return null;
            }
            if (IsCompatibleDark(bufferFrame, darkFrame.Frame))
            {
                return darkFrame;
            }

            using(darkFrame)
            {
                //Check if what we got was "compatible"
                if (bufferFrame.Info.ColorPlanes != darkFrame.Frame.Info.ColorPlanes)
                {
                    //Dark frame has wrong number of channels!
                    return null;
                }
                // The crop path continues only when the dark's bit depth is strictly greater than
                // the frame's; an equal or lower depth gives null.
                if (darkFrame.Frame.Info.BitDepth <= bufferFrame.Info.BitDepth)
                {
                    return null;
                }

                if (_panControl == null || _tiltControl == null)
                {
                    //Cannot use cropped or ROI frame if we can't see how much the camera was cropped
                    return null;
                }

                var maxBinnedSize = _resoltionControl.GetMaxBinnedSize();
                if (maxBinnedSize != darkFrame.Frame.Info.Size)
                {
                    //We can only cope with frames taken at the max ROI size
                    return null;
                }

                // Example: a max binned size of 1920x1080 with pan maximum 640 and tilt maximum
                // 360 accepts only 1280x720 frames.
                if (maxBinnedSize.Width - _panControl.Maximum != bufferFrame.Info.Width)
                {
                    //ROI frame width is not compatible
                    return null;
                }
                if (maxBinnedSize.Height - _tiltControl.Maximum != bufferFrame.Info.Height)
                {
                    //ROI frame height is not compatible
                    return null;
                }

                return FrameReference.Attach(darkFrame.Frame.CutROI(new Rectangle(_panControl.Value, _tiltControl.Value,
                    bufferFrame.Info.Width, bufferFrame.Info.Height)));
            }
        }

        public bool FilteringFramesInTransform { get; set; }

        /// <summary>
        /// Requires an equal pixel count and a dark bit depth at least as high as the frame's.
        /// Example: a 12-bit frame accepts a 16-bit dark but not an 8-bit one.
        /// </summary>
        private static bool IsCompatibleDark(ICapturedFrame frame, ICapturedFrame darkFrame)
        {
            if (frame == null || darkFrame == null)
            {
                return false;
            }

            if (!frame.Info.SamePelCountAs(darkFrame.Info))
            {
                return false;
            }

            //Attaching a dark frame with a lower bit depth will lead to it fully subtracting
            return darkFrame.Info.BitDepth >= frame.Info.BitDepth;
        }

        private void DispatchFrameForCapture(BufferFrame frame)
        {
            // Frames are only queued while a capture is queueing; otherwise this does nothing.
            if (_queueFrames)
            {
                QueueCapturedFrame(frame);
            }
        }

        /// <summary>
        /// An empty queue always accepts one frame, even with a tiny pool. Otherwise the count must
        /// be below the pool size minus 2. With 10 pooled buffers, frames are queued until 8 are
        /// waiting, and the next is counted as OutOfBuffers.
        /// </summary>
        private void QueueCapturedFrame(BufferFrame frame)
        {
            // Leave at least 2 buffers free
            if (_queuedFrames.Count == 0 || (_queuedFrames.Count < BufferFactory.Instance.PooledBufferCount - 2))
            {
                if (!IsPaused)
                {
                    // Marked immutable before it is shared with the write thread.
                    frame.MarkImmutable();
                    _queuedFrames.Enqueue(new FrameReference(frame));
                }
                else
                {
                    _droppedFromWriteQueue += 1;
                    DroppedFrameLogger.Count(DroppedFrameType.CapturePaused);
                }
            }
            else
            {
                DroppedFrameLogger.Count(DroppedFrameType.OutOfBuffers);
                _droppedFromWriteQueue += 1;
            }
        }

        /// <summary>
        /// Single-slot preview: the frame is kept only if the previous one has been taken;
        /// otherwise it is not stored. ImageReadyEvent fires either way.
        /// </summary>
        private void DispatchFrameForPreview(BufferFrame frame)
        {
            var currentDevice = CurrentDevice;
            lock (_lock)
            {
                if (currentDevice != null)
                {
                    if (_latestImage == null)
                    {
                        frame.CheckValid();
                        // We have already copied frames if we need them, so we can just use the  
                        // passed in object now
                        _latestImage = new FrameReference(frame);

                    }
                    else
                    {
                        // Still processing the last one - so we need to drop this frame
                        if (frame.FilterState == FilterState.Pending)
                        {
                            // Because this frame is not kept for preview, a Pending state becomes
                            // AsPrevious. The write thread then applies the last resolved decision
                            // instead of spinning up to one second waiting for a change.
                            frame.FilterState = FilterState.AsPrevious;
                        }
                    }
                }
            }

            ImageReadyEvent?.Invoke(this, null);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Logger.LogStart();
            // Close stops the preview thread and disposes the device before the events and queue
            // it uses are disposed.
            Close();
            // _disposed is set under the same lock, so a concurrent GetPreviewFrame cannot retain
            // a new copy after the cached frames are cleared.
            lock (_lock)
            {
                _latestImage?.Dispose();
                _previousImage?.Dispose();
                _latestImage = null;
                _previousImage = null;
                _disposed = true;
            }
            _queuedFrames?.Dispose();
            _frameReadyEvent.Dispose();
            _flatSelectionControl?.Dispose();
            _darkSelectionControl?.Dispose();
            _shutdownProcessEvent?.Dispose();
            Logger.LogEnd();
        }

        public void DontFailToBuild()
        {
            // We don't really want this, but it keeps the compiler quiet until we use the event ourselves!
            DeviceRemovedEvent?.Invoke(this, null);
        }

        private PropertyControls.IIntPropertyControl _panControl;
        private PropertyControls.IIntPropertyControl _tiltControl;
        private IResolution _resoltionControl;
        private BackgroundSubtractionControl _backgroundSubtractionControl;

        /// <summary>
        /// Builds the camera's control map and adds the preprocessing controls this provider reads
        /// while processing. Colour space and resolution are mandatory and throw if absent. Pan and
        /// tilt may be missing, which only disables ROI cropping of darks and flats.
        /// </summary>
        public PropertyControls.ControlMap GetControls(Interfaces.IPreviewControl previewControl)
        {
            var c = CurrentDevice.GetControls(previewControl);
            _colourspace = c.SelectMany(x => x.Controls).FirstOrDefault(x => x.Id == CommonPropertyIDs.ColourSpace) as IColourSpaceControl;
            if (_colourspace == null)
            {
                throw new InvalidOperationException("No colour space control. This camera cannot be started.");
            }
            var resolution = c.SelectMany(x => x.Controls)
                .FirstOrDefault(x => x.Id == CommonPropertyIDs.Resolution) as IResolution;
            if (resolution == null)
            {
                throw new InvalidOperationException("No resolution control. This camera cannot be started.");
            }
            _panControl = c.Find(CommonPropertyIDs.Pan) as IIntPropertyControl;
            _tiltControl = c.Find(CommonPropertyIDs.Tilt) as IIntPropertyControl;
            _resoltionControl = c.Find(CommonPropertyIDs.Resolution) as IResolution;
            _darkSelectionControl = new PropertyControls.DarkSelectionControl(
                                                                                previewControl,
                                                                                CurrentDevice.Name,
                                                                                _colourspace,
                                                                                resolution,
                                                                                c.Find(CommonPropertyIDs.Exposure) as PropertyControls.IExposurePropertyControl,
                                                                                c.Find(CommonPropertyIDs.Gain),
                                                                                c.Find(CommonPropertyIDs.Binning) as DiscreteValuePropertyControl
                                                                              );
            _flatSelectionControl = new PropertyControls.FlatSelectionControl(previewControl, CurrentDevice.Name, resolution, _colourspace);
            // The threshold control reads and writes _lineSuppresionThreshold through lambdas,
            // over a range of 0 to 40. It starts at 35 and is disabled on the next line.
            var lineSuppressionThresholdControl = new DoublePropertyControl(new Features.LambdaDoubleFeature(ControlNames.LineSuppressionThreshold, x => _lineSuppresionThreshold = x, () => _lineSuppresionThreshold, 0, 40) , null, previewControl) { Value = 35 };
            _lineSuppressionControl = new LineSuppressionControl(previewControl, lineSuppressionThresholdControl);
            lineSuppressionThresholdControl.SetEnabled(false);
            _planetaryStabilization = new PlanetaryStabilizationControl(previewControl);
            // Stabilisation starts disabled; Start enables it when the mode allows.
            _planetaryStabilization.SetEnabled(false);
            _backgroundSubtractionControl = new BackgroundSubtractionControl(previewControl);

            var preprocessingCategory = CategoryNames.Preprocessing;
            // Appends to an existing Preprocessing category or creates one, keeping the same
            // control order either way.
            if (c.ContainsKey(preprocessingCategory))
            {
                c[preprocessingCategory].Add(_backgroundSubtractionControl);
                c[preprocessingCategory].Add(_planetaryStabilization);
                c[preprocessingCategory].Add(lineSuppressionThresholdControl);
                c[preprocessingCategory].Add(_lineSuppressionControl);
                c[preprocessingCategory].Add(_flatSelectionControl);
                c[preprocessingCategory].Add(_darkSelectionControl);
            }
            else
            {
                c.Add(preprocessingCategory, new List<IBasePropertyControl>
                {
                    _backgroundSubtractionControl,
                    _planetaryStabilization,
                    lineSuppressionThresholdControl,
                    _lineSuppressionControl,
                    _flatSelectionControl,
                    _darkSelectionControl
                });
            }

            return c;
        }

        public bool IsGrabbingRunning => CurrentDevice?.IsRunning ?? false;

        public bool HasPreviousFrame()
        {
            return _previousImage != null;
        }

        protected virtual void OnNotificationMessage(NotificationEventArgs e)
        {
            NotificationMessage?.Invoke(this, e);
        }
        public void WriteCaptureHistogram(string filename)
        {
            CaptureWriter?.WriteHistogram(filename);
        }

        public IntPtr CameraHandle
        {
            get
            {
                var device = CurrentDevice;
                // IntPtr.Zero when there is no device.
                return device?.CameraHandle ?? IntPtr.Zero;
            }
        }

        public IEnumerable<int> GetGainsOfInterest()
        {
            return CurrentDevice.GetGainsOfInterest();
        }

        protected virtual void OnFrameCaptured(FrameCapturedEventArgs e)
        {
            FrameCaptured?.Invoke(this, e);
        }
    }    
}
