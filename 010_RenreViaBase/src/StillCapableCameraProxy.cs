/*
 * Adds a still mode to a camera proxy whose capture loop calls WaitForFrameNeeded before each
 * frame. In live mode, frames flow continuously. In still mode, the loop waits until
 * CaptureStillFrame signals an auto-reset event, and then the next FrameCompleted frame is handed
 * to the caller with one reference. The LiveMode setter and BeginStartPreview call the subclass's
 * PutCameraInLiveMode or PutCameraInStillMode, each after clearing any pending still request.
 */
using RenreVia.Base.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenreVia.Base
{
    /// <summary>
    /// An abstract base class for cameras that support native still image or burst mode, in addition to
    /// live mode.
    /// </summary>
    public abstract class StillCapableCameraProxy : CameraProxyBase
    {
        private bool _liveMode;
        private readonly AutoResetEvent _stillFrameEvent = new AutoResetEvent(false);
        /// <summary>
        /// True while a CaptureStillFrame call is waiting. It rejects a second concurrent call and
        /// tells the LiveMode setter that a pending frame must be cancelled.
        /// </summary>
        private bool _capturingStillFrame;

        protected StillCapableCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            _liveMode = true;
        }

        /// <inheritDoc />
        public override bool CanRunStillMode => true;

        /// <inheritDoc />
        public override bool LiveMode
        {
            get => _liveMode;
            // When the camera is not running, only the flag changes, and BeginStartPreview applies
            // it on the next start. The field is written last, so a throw for an unsupported live
            // mode leaves the mode unchanged.
            set
            {
                if (_liveMode == value)
                    return;
                if (value)
                {
                    // Requesting live mode
                    if (!CanRunLiveMode)
                        throw new InvalidOperationException("Camera cannot run in live mode");
                    if (IsRunning)
                    {
                        if (_capturingStillFrame)
                            SafeCancelFrame();
                        EnterLiveMode();
                    }
                }
                else
                {
                    if (IsRunning)
                    {
                        EnterStillMode();
                        SafeCancelFrame();
                    }
                }
                _liveMode = value;
            }
        }

        /// <inheritDoc />
        public override async Task<BufferFrame> CaptureStillFrame(CancellationToken token)
        {
            if (_capturingStillFrame)
                throw new InvalidOperationException("Already capturing a still frame");

            // Make sure exposure is set exactly to what's selected at the point we want to capture a still frame
            SetExposure(_exposureControl);
                
            BufferFrame frame = null;
            bool complete = false;
            var theLock = new object();
            // Cleared under the lock in finally, so a frame arriving after the capture has ended
            // gets no reference that nobody would release.
            bool addRefFrame = true;
            try
            {
                FrameCompleted += OnFrameCompleted;
                _capturingStillFrame = true;
                _stillFrameEvent.Set();
                // Polls every 10 ms. A cancelled token makes Task.Delay throw, which lands in the
                // catch below.
                while (!complete)
                {
                    await Task.Delay(10, token);
                }

                // The handler's reference is released in finally, so this extra reference is the
                // one the caller owns and must release.
                frame?.AddRef();
                return frame;
            }
            catch (OperationCanceledException)
            {
                Logger.Warn("Capturing single frame cancelled, returning null");
                SafeCancelFrame();
                return null;
            }
            finally
            {
                lock (theLock)
                {
                    _capturingStillFrame = false;
                    addRefFrame = false;
                    FrameCompleted -= OnFrameCompleted;
                    frame?.Release();
                }
            }

            // Keeps only the first frame delivered after subscribing. A null frame still ends the
            // wait, and the method then returns null.
            void OnFrameCompleted(object sender, GenericEventArgs<BufferFrame> genericEventArgs)
            {
                lock (theLock)
                {
                    if (complete)
                        return;
                    frame = genericEventArgs.EventData;
                    if (frame == null)
                    {
                        Logger.Warn("FrameCompleted event with null frame");
                    }
                    if (addRefFrame)
                    {
                        frame?.AddRef();
                    }
                    complete = true;
                }
            }
        }

        protected override void BeginStartPreview()
        {
            if (_liveMode)
                EnterLiveMode();
            else
                EnterStillMode();
        }

        private void EnterLiveMode()
        {
            _stillFrameEvent.Reset();
            PutCameraInLiveMode();
        }

        protected abstract void PutCameraInStillMode();
        protected abstract void PutCameraInLiveMode();

        private void EnterStillMode()
        {
            _stillFrameEvent.Reset();
            PutCameraInStillMode();
        }

        /// <summary>
        /// The 1 ms wait also consumes the signal, so one request lets one frame through.
        /// </summary>
        private bool WaitForStillFrameRequest()
        {
            return _stillFrameEvent.WaitOne(1);
        }

        protected override bool WaitForFrameNeeded()
        {
            // Waits until the SDK is ready for us to copy a frame (if we are in live mode) or we have
            // a pending request for a single frame while in still mode
            if (IsStopSignalled())
                return false;

            if (LiveMode)
                return true;
            // Rechecks for a stop signal and for a switch to live mode about every 11 ms (1 ms
            // wait plus 10 ms sleep) until a still request arrives.
            while (!LiveMode && !WaitForStillFrameRequest())
            {
                if (IsStopSignalled())
                    return false;
                Thread.Sleep(10);
            }

            return true;
        }
    }
}
