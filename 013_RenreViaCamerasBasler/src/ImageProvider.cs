/*
 * Runs a Basler camera through the pylon C API and keeps its latest frame for preview and capture.
 * Open creates and opens the device by index, and Start then registers and queues four
 * payload-sized buffers and starts a background thread. That thread waits on the grabber, takes
 * each result and passes good ones to HandleGrabbedFrame. HandleGrabbedFrame copies the data into
 * a BufferFrame, unpacking it if needed, writes it while capturing and keeps it as the latest
 * frame under _frameLock. Frames are kept only after OnStartCapture has set a colour space and
 * size. Stop joins the thread before tearing the grabber down, and Close calls Stop and
 * OnStopCapture before closing the device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using PylonC.NET;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Cameras.Basler.SupportLib;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// The plug-in's own version of pylon's sample ImageProvider: opens a device, runs the stream
    /// grabber on a thread and hands each grabbed buffer to HandleGrabbedFrame. Frames are unpacked
    /// from 12-bit packed formats when FrameUnpacker is set (OnStartCapture).
    /// </summary>
    public class ImageProvider : IImageProvider
    {
        /// <summary>
        /// Start registers and queues this many buffers, and the grabber's maximum buffer count is
        /// set to the same value.
        /// </summary>
        private const uint NumBuffers = 4;

        public class GrabErrorEventArgs : EventArgs
        {
            public GrabErrorEventArgs(Exception exception, string message)
            {
                Exception = exception;
                Message = message;
            }

            public Exception Exception { get; }
            public string Message { get; }
        }

        /// <summary>
        /// Holds the default value while no device is open; IsOpen and Close test it with IsValid.
        /// </summary>
        protected PYLON_DEVICE_HANDLE _hDev;
        protected PYLON_STREAMGRABBER_HANDLE _hGrabber;
        private PYLON_WAITOBJECT_HANDLE _hWait;
        /// <summary>
        /// Maps each registered buffer handle back to its managed buffer, so HandleGrabbedFrame can
        /// reach the memory of a grab result. Start fills it and Stop empties it.
        /// </summary>
        internal readonly Dictionary<PYLON_STREAMBUFFER_HANDLE, PylonBuffer<byte>> MBuffers = new Dictionary<PYLON_STREAMBUFFER_HANDLE, PylonBuffer<byte>>();
        private Thread _grabThread;
        /// <summary>
        /// Written by Start and Stop and read by the grab thread on every pass; volatile makes the
        /// thread see the change.
        /// </summary>
        private volatile bool _grabThreadRun;
        private string _lastError = "";

        /// <summary>
        /// Guards _lastFrame and _newFrame, which the grab thread writes and preview callers read.
        /// </summary>
        private readonly object _frameLock = new object();
        private BufferFrame _lastFrame;
        /// <summary>
        /// Set for each kept frame and cleared by GetPreviewFrame, so a caller that asks for a new
        /// frame gets each frame at most once.
        /// </summary>
        private bool _newFrame;
        private Size _captureSize;
        /// <summary>
        /// Null until OnStartCapture runs; while it is null, grabbed buffers are requeued without
        /// any frame being kept.
        /// </summary>
        private ColourSpaceInfo _captureColourSpace;
        private bool _capturing;
        /// <summary>
        /// Null means no limit on written frames.
        /// </summary>
        private int? _frameCountLimit;

        public event EventHandler DeviceOpenedEvent;
        public event EventHandler DeviceClosingEvent;
        public event EventHandler DeviceClosedEvent;
        public event EventHandler<GrabErrorEventArgs> GrabErrorEvent;

        public event EventHandler<DrainWriteQueueEventArgs> DrainingWriteQueue;
        public event EventHandler<NotificationEventArgs> NotificationMessage;
        public event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        public event EventHandler ImageReadyEvent;
        public event EventHandler ImageUpdateEvent;
        public event EventHandler GrabbingStartedEvent;
        public event EventHandler GrabbingStoppedEvent;
        public event EventHandler DeviceRemovedEvent;

        /// <summary>Set while a 12-bit packed format is captured.</summary>
        internal FrameUnpacker FrameUnpacker { get; private set; }

        /// <summary>Drives frames in LX (trigger width) mode; null for timed exposures.</summary>
        public IFrameControl ManualFrameControl { get; set; }

        public bool IsOpen => _hDev.IsValid && Pylon.DeviceIsOpen(_hDev);

        public bool IsGrabbingRunning => _grabThreadRun;

        public IntPtr CameraHandle => IntPtr.Zero;

        public ICaptureFileWriter CaptureWriter { get; set; }
        public int CapturedFrameCount { get; private set; }
        public int FrameCount { get; private set; }
        public int BadFrameCount { get; private set; }
        public AdditionalStatus AdditionalStats => null;
        public FrameProgress FramePercentComplete => ManualFrameControl?.GetFrameProgress();
        public IFrameProcessor FrameProcessor { get; set; }
        public bool LiveView { get; set; } = true;
        public bool IsPaused { get; set; }
        public bool FilteringFramesInTransform { get; set; }

        public void Open(uint index)
        {
            try
            {
                // If creating or opening fails, the handle is reset so IsOpen and Close treat the
                // device as not opened. The message is kept for GetLastErrorMessage and the
                // exception is rethrown, so DeviceOpenedEvent is not raised.
                _hDev = Pylon.CreateDeviceByIndex(index);
                Pylon.DeviceOpen(_hDev, Pylon.cPylonAccessModeControl | Pylon.cPylonAccessModeStream);
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                _hDev = default(PYLON_DEVICE_HANDLE);
                throw;
            }
            DeviceOpenedEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            // Closing when nothing is open does nothing and raises no events.
            if (!_hDev.IsValid) return;
            DeviceClosingEvent?.Invoke(this, EventArgs.Empty);
            // The grab thread and grabber are stopped before the device handle is closed and
            // destroyed, so the thread is not using it.
            Stop();
            OnStopCapture();
            Pylon.DeviceClose(_hDev);
            Pylon.DestroyDevice(_hDev);
            _hDev = default(PYLON_DEVICE_HANDLE);
            DeviceClosedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Prepares the stream grabber with its buffers and starts acquisition.</summary>
        public virtual void Start()
        {
            // Calling Start while it is already running, or with no open device, does nothing.
            if (_grabThreadRun || !IsOpen) return;
            // PayloadSize is the byte count of one frame; every buffer is allocated at this size.
            var payload = (uint)Pylon.DeviceGetIntegerFeature(_hDev, "PayloadSize");
            _hGrabber = Pylon.DeviceGetStreamGrabber(_hDev, 0);
            Pylon.StreamGrabberOpen(_hGrabber);
            _hWait = Pylon.StreamGrabberGetWaitObject(_hGrabber);
            Pylon.StreamGrabberSetMaxNumBuffer(_hGrabber, NumBuffers);
            Pylon.StreamGrabberSetMaxBufferSize(_hGrabber, payload);
            // The buffer count and size limits are set before PrepareGrab, and the buffers are
            // registered after it.
            Pylon.StreamGrabberPrepareGrab(_hGrabber);
            for (var i = 0; i < NumBuffers; i++)
            {
                var buffer = new PylonBuffer<byte>(payload, true);
                var handle = Pylon.StreamGrabberRegisterBuffer(_hGrabber, ref buffer);
                MBuffers.Add(handle, buffer);
            }
            // Every buffer is queued before AcquisitionStart so the camera has memory to fill from
            // its first frame.
            foreach (var handle in MBuffers.Keys)
            {
                Pylon.StreamGrabberQueueBuffer(_hGrabber, handle, 0);
            }
            Pylon.DeviceExecuteCommandFeature(_hDev, "AcquisitionStart");
            _grabThreadRun = true;
            _grabThread = new Thread(GrabLoop) { IsBackground = true, Name = "Basler grab thread" };
            _grabThread.Start();
            GrabbingStartedEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            // Calling Stop when not running does nothing.
            if (!_grabThreadRun) return;
            _grabThreadRun = false;
            // Clearing the flag and joining lets the loop finish its current pass, at most a 100
            // ms wait plus one frame's handling, before the grabber is cancelled and closed.
            _grabThread.Join();
            _grabThread = null;
            Pylon.DeviceExecuteCommandFeature(_hDev, "AcquisitionStop");
            // After the cancel, pending results are drained until none are left, so every buffer
            // can be deregistered.
            Pylon.StreamGrabberCancelGrab(_hGrabber);
            while (Pylon.StreamGrabberRetrieveResult(_hGrabber, out _))
            {
            }
            foreach (var pair in MBuffers)
            {
                Pylon.StreamGrabberDeregisterBuffer(_hGrabber, pair.Key);
                pair.Value.Dispose();
            }
            MBuffers.Clear();
            Pylon.StreamGrabberFinishGrab(_hGrabber);
            Pylon.StreamGrabberClose(_hGrabber);
            GrabbingStoppedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void GrabLoop()
        {
            while (_grabThreadRun)
            {
                // The 100 ms wait timeout makes the loop re-check _grabThreadRun even when no
                // frames arrive.
                if (!Pylon.WaitObjectWait(_hWait, 100)) continue;
                if (!Pylon.StreamGrabberRetrieveResult(_hGrabber, out var result)) continue;
                // Only a Failed status counts as a bad frame and raises GrabErrorEvent; other
                // non-grabbed results just have their buffer requeued. Requeueing happens only
                // while running, because Stop is otherwise tearing the grabber down.
                if (result.Status != EPylonGrabStatus.Grabbed)
                {
                    if (result.Status == EPylonGrabStatus.Failed)
                    {
                        BadFrameCount++;
                        GrabErrorEvent?.Invoke(this, new GrabErrorEventArgs(null, "Grab failed, error 0x" + result.ErrorCode.ToString("X")));
                    }
                    if (_grabThreadRun) Pylon.StreamGrabberQueueBuffer(_hGrabber, result.hBuffer, 0);
                    continue;
                }
                // This counts every grabbed result, including ones whose handling then throws;
                // those are also counted in BadFrameCount.
                FrameCount++;
                try
                {
                    HandleGrabbedFrame(result);
                }
                catch (Exception ex)
                {
                    _lastError = ex.Message;
                    Logger.Error(ex, "Handling a grabbed Basler frame");
                    BadFrameCount++;
                    GrabErrorEvent?.Invoke(this, new GrabErrorEventArgs(ex, ex.Message));
                    // After an error the buffer is requeued here so the grabber does not lose it.
                    if (_grabThreadRun) Pylon.StreamGrabberQueueBuffer(_hGrabber, result.hBuffer, 0);
                }
            }
        }

        /// <summary>
        /// Keeps the grabbed buffer as the latest frame (written to CaptureWriter while capturing)
        /// and gives the buffer back to the grabber.
        /// </summary>
        protected virtual void HandleGrabbedFrame(PylonGrabResult_t grabResult)
        {
            var buffer = MBuffers[grabResult.hBuffer];
            BufferFrame frame = null;
            // The data is copied into a new frame before the buffer is requeued below, so the
            // grabber can refill the buffer at once.
            if (_captureColourSpace != null)
            {
                frame = new BufferFrame(_captureSize.Width, _captureSize.Height, _captureColourSpace);
                if (FrameUnpacker != null)
                {
                    // Packed 12-bit data is first expanded into the unpacker's own buffer, and
                    // that buffer is copied into the frame.
                    FrameUnpacker.UnpackData(buffer.Pointer, (int)grabResult.PayloadSize);
                    frame.CopyFrom(FrameUnpacker.UnpackedData, FrameUnpacker.UnpackedLength);
                }
                else
                {
                    frame.CopyFrom(buffer.Pointer, (int)grabResult.PayloadSize);
                }
                // Exposure comes from the manual frame control, or 0 when there is none.
                frame.Info.ExposureMs = ManualFrameControl?.GetExposureMS() ?? 0;
            }
            Pylon.StreamGrabberQueueBuffer(_hGrabber, grabResult.hBuffer, 0);
            if (frame == null) return;

            // A frame is written only while capturing, not paused, with a writer, and below the
            // limit. With a limit of 100, frames are written until CapturedFrameCount reaches 100,
            // and later frames are only kept for preview until capture is stopped.
            if (_capturing && !IsPaused && CaptureWriter != null
                && (_frameCountLimit == null || CapturedFrameCount < _frameCountLimit))
            {
                using (var fr = new FrameReference(frame))
                {
                    CaptureWriter.WriteFrame(fr);
                }
                CapturedFrameCount++;
                FrameCaptured?.Invoke(this, new FrameCapturedEventArgs { Frame = frame });
            }
            // The previous latest frame is released as it is replaced, so only one frame is held
            // here.
            lock (_frameLock)
            {
                _lastFrame?.Release();
                _lastFrame = frame;
                _newFrame = true;
            }
            ImageReadyEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnStartCapture(IColourSpace colourSpaceControl, Size sz)
        {
            // The colour space is wrapped as unpacked so frames describe the layout after
            // unpacking. Any earlier unpacker is disposed, and a new one is made only for packed
            // 12-bit data.
            _captureSize = sz;
            _captureColourSpace = new ColourSpaceInfo(new UnpackedColourSpace(colourSpaceControl));
            FrameUnpacker?.Dispose();
            FrameUnpacker = colourSpaceControl.IsPacked && colourSpaceControl.EffectiveBitDepth == 12
                ? new FrameUnpacker(sz.Width, sz.Height, 12)
                : null;
        }

        /// <summary>
        /// Also resets the written-frame count and sets the limit. Capture is turned on only if
        /// CaptureWriter is already set, so the writer must be assigned before this call.
        /// </summary>
        public void OnStartCapture(IColourSpace colourSpaceControl, Size sz, int? frameCountLimit)
        {
            OnStartCapture(colourSpaceControl, sz);
            _frameCountLimit = frameCountLimit;
            CapturedFrameCount = 0;
            _capturing = CaptureWriter != null;
        }

        /// <summary>
        /// Stops writing frames but keeps the unpacker, which OnStopCapture later disposes.
        /// </summary>
        public void BeforeStopCapture()
        {
            _capturing = false;
        }

        /// <summary>
        /// The colour space and size stay set, so frames keep being kept for preview after the
        /// capture ends.
        /// </summary>
        public virtual void OnStopCapture()
        {
            _capturing = false;
            FrameUnpacker?.Dispose();
            FrameUnpacker = null;
        }

        public void ResetCounts()
        {
            FrameCount = 0;
            BadFrameCount = 0;
            CapturedFrameCount = 0;
        }

        /// <summary>
        /// Returns a new reference to the latest frame. It returns null when there is no frame, or
        /// when a new frame is required and the latest one was already handed out.
        /// </summary>
        public FrameReference GetPreviewFrame(Func<string> getCameraSettings, bool toTransform, bool requireNewFrame)
        {
            lock (_frameLock)
            {
                if (_lastFrame == null || (requireNewFrame && !_newFrame)) return null;
                _newFrame = false;
                return new FrameReference(_lastFrame);
            }
        }

        /// <summary>
        /// Releases and clears the latest frame; returns false if there was none.
        /// </summary>
        public bool ReleaseImage()
        {
            lock (_frameLock)
            {
                if (_lastFrame == null) return false;
                _lastFrame.Release();
                _lastFrame = null;
                return true;
            }
        }

        public bool HasPreviousFrame()
        {
            lock (_frameLock) return _lastFrame != null;
        }

        public void WriteCaptureHistogram(string filename)
        {
        }

        public IEnumerable<int> GetGainsOfInterest()
        {
            return new int[0];
        }

        /// <summary>
        /// The factory is built on the current device handle, so it needs an open device.
        /// </summary>
        internal FeatureFactory BuildFeatureFactory()
        {
            return new FeatureFactory(_hDev);
        }

        public string GetLastErrorMessage()
        {
            return _lastError;
        }

        /// <summary>
        /// Closing stops grabbing first, and then the last kept frame is released.
        /// </summary>
        public void Dispose()
        {
            Close();
            ReleaseImage();
        }
    }
}
