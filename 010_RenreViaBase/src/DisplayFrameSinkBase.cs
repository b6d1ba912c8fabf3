/*
 * Base class for sinks that push camera frames to a UI display one at a time. DisplayFrame waits
 * at most 1 ms for the single semaphore permit and keeps its own reference to the frame as the
 * last frame. It then turns the frame into a bitmap through ReduceBitDepth and the derived
 * FrameToBitmap, and hands that bitmap to the derived SinkFrameToUI on a worker task. Frames that
 * arrive while the permit is out are disposed. The last frame serves pixel queries until Clear or
 * Dispose releases it.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.TextFormatting;

namespace RenreVia.Base
{
    public abstract class DisplayFrameSinkBase<T> : IDisplayFrameSink
    {
        private double _whitePoint = 1.0;

        private double _midTonePoint = 0.5;

        private double _blackPoint = 0.0;
        private readonly Semaphore _semaphore = new Semaphore(1, 1);
        protected bool _useBilinear;
        private FrameReference _lastFrame;
        private readonly object _lastFrameLock = new object();
        private bool _disposed;
        protected string _cameraName;
        protected abstract ICapturedFrame GetDisplayedFrameImpl();
        protected abstract Task SinkFrameToUI(T frameBitmap, Size imageSize);
        protected abstract T FrameToBitmap(FrameReference frameRef);

        public void AttachToUI(IFrameDisplay target)
        {
            _frameDisplay = target;
        }
        
        public event EventHandler<FrameDisplayEventArgs> BeforeFrameDisplay;
        protected IFrameDisplay _frameDisplay;

        public double BlackPoint
        {
            get => _blackPoint;
            // Clamped to at least 0.001 below the mid point: with the mid point at 0.5, setting
            // 0.6 stores 0.499.
            set => _blackPoint = Math.Min(value, MidTonePoint - 0.001);
        }

        public double WhitePoint
        {
            get => _whitePoint;
            // Clamped to at least 0.001 above the mid point: with the mid point at 0.5, setting
            // 0.3 stores 0.501.
            set => _whitePoint = Math.Max(value, MidTonePoint + 0.001);
        }

        public double MidTonePoint
        {
            get => _midTonePoint;
            // Kept strictly between the black and white points. With black at 0 and white at 1,
            // setting 2 gives min(2, 0.999) = 0.999, and setting -1 gives max(-1, 0.001) = 0.001.
            set => _midTonePoint = Math.Max(Math.Min(value, WhitePoint - 0.001), BlackPoint + 0.001);
        }

        public IWin32Window Window => _frameDisplay?.Window;

        public Point Location { get; set; }
        public Size Size { get; set; }

        public ICapturedFrame GetDisplayedFrame()
        {
            var f = GetDisplayedFrameImpl();

            // Four-plane frames are converted to three planes, and the four-plane original is
            // disposed when the using block ends. Other frames, and null, are returned unchanged.
            if (f?.Info?.ColorPlanes == 4)
            {
                using (new DisposableFrame(f))
                {
                    return f.ChangeColorPlaneCount(3);
                }
            }
            else
                return f;
        }

        public void DisplayFrame([Base.Annotations.NotNull] FrameReference frameToDisplay)
        {
            _cameraName = frameToDisplay.Frame.Info.CameraName;
            // See if we can handle this new frame without dropping it
            // Note that we have to drop frames if the sink does not consume them quickly enough
            if (!_disposed && _semaphore.WaitOne(1))
            {
                // We can handle it
                try
                {
                    // ensure we have a minimal memory copy of this frame for UI display
                    var imageSize = frameToDisplay.Frame.Info.Size;
                    // The last frame gets its own FrameReference, separate from the one passed in,
                    // because CreateBitmapForUI goes on to dispose the passed-in reference.
                    lock (_lastFrameLock)
                    {
                        _lastFrame?.Dispose();
                        _lastFrame = new FrameReference(frameToDisplay.Frame);

                        // Exposures of 100 ms or more select bilinear scaling: 100 ms gives true
                        // and 99.9 ms gives false.
                        _useBilinear = frameToDisplay.Frame.Info.ExposureMs >= 100;
                    }

                    BeforeFrameDisplay?.Invoke(this, new FrameDisplayEventArgs(frameToDisplay.Frame));
                    var frameBitmap = CreateBitmapForUI(frameToDisplay);

                    // The task is not awaited, so DisplayFrame returns while the UI call is still
                    // running, and errors from that call are logged instead of thrown.
                    Task.Run(async () =>
                    {

                        try
                        {
                            await SinkFrameToUI(frameBitmap, imageSize);
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Display frame sink could not show a frame: " + ex.Message);
                        }
                        finally
                        {
                            // The permit is released only after the UI call has finished, which is
                            // what limits display to one frame at a time.
                            _semaphore.Release();
                        }

                    });
                }
                catch (Exception)
                {
                    // A failure before the task starts returns the permit here, so later frames
                    // are not all dropped, and the error then goes on to the caller.
                    _semaphore.Release();
                    throw;
                }
            }
            else
            {
                // We cannot handle it, so drop it
                frameToDisplay.Dispose();
            }
        }

        private T CreateBitmapForUI(FrameReference frameToDisplay)
        {
            // ReduceBitDepth takes over frameToDisplay, and the reference it returns, whether new
            // or the same one, is disposed once FrameToBitmap has built the bitmap.
            using (var tempFrameRef = ReduceBitDepth(frameToDisplay))
            {
                return FrameToBitmap(tempFrameRef);
            }
        }

        protected FrameReference ReduceBitDepth(FrameReference frameRef)
        {
            // The stretch runs when any level is off its default: black more than 0.0001 from 0,
            // or mid or white more than 0.01 from 0.5 or 1.0. For example, mid 0.505 with black 0
            // and white 1 counts as default and skips it.
            if (Math.Abs(BlackPoint) > 0.0001 || Math.Abs(_midTonePoint - 0.5) > 0.01 || Math.Abs(WhitePoint - 1.0) > 0.01)
            {
                var stretch = new ReciprocalLevelStretch(BlackPoint, _midTonePoint, WhitePoint);
                var outFrame = FrameReference.Attach(frameRef.Frame.DisplayTransform(stretch));
                frameRef.Dispose();
                return outFrame;
            }
            else if(frameRef.Frame.Info.BitDepth > 8)
            {
                // Without a stretch, frames deeper than 8 bits are still reduced to 8 bits; 8-bit
                // frames pass through untouched.
                var outFrame = frameRef.Frame.ChangeBitDepth(8);
                frameRef.Dispose();
                return FrameReference.Attach(outFrame);
            }
            else
                return frameRef;
        }

        public PixelValue GetPixelValue(int x, int y)
        {
            using (var fr = GetLastFrameReference())
            {
                return _lastFrame?.Frame.GetPixelValue(x, y);
            }
        }

        protected FrameReference GetLastFrameReference()
        {
            // The new reference is made under the lock, so Clear or DisplayFrame cannot dispose
            // the frame between reading the field and wrapping it. The caller must dispose the
            // result, which is null when there is no last frame.
            lock (_lastFrameLock)
            {
                var lf = _lastFrame;
                if (lf == null)
                    return null;
                else
                    return new FrameReference(lf.Frame);
            }
        }

        public virtual void Clear()
        {
            lock (_lastFrameLock)
            {
                _lastFrame?.Dispose();
                _lastFrame = null;
            }

            _frameDisplay?.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Frames arriving from now on are dropped. The semaphore is not disposed: a frame
            // already on its way to the UI still releases it.
            _disposed = true;
            Clear();
            Logger.Info("Display frame sink disposed.");
        }
    }
}
