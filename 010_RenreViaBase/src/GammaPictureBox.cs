namespace RenreVia.Base
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Threading;
    using System.Windows.Forms;
    using Annotations;

    /// <summary>
    /// Implementation of a <see cref="T:System.Windows.Forms.PictureBox"/> which applies gamma corrections
    /// using pixel arithametics when possible.
    /// </summary>
    public class GammaPictureBox : PictureBox, IImageDisplay
    {
        #region Fields

        /// <summary>
        /// Semaphore which allows only one frame to be enqueued for drawing
        /// </summary>
        private readonly Semaphore _semaphore = new Semaphore(1, 1);

        /// <summary>
        /// Bitmap that gets passed back to the caller to use as a target for the
        /// next drawing operation.
        /// </summary>
        private Bitmap _spareBitmap;

        /// <summary>
        /// Object we use for locking the <see cref="_spareBitmap"/>
        /// </summary>
        private readonly object _lock = new object();

        private double _blackPoint;

        private double _whitePoint = 1.0;

        private double _midTonePoint = 0.5;

        private bool _appliedCorrections;

        private bool _disposed;

        /// <summary>
        /// Whether to use bilinear or nearest neighbour interpolation when the frame
        /// is displayed smaller than actual size
        /// </summary>
        private bool _useBilinear;

        #endregion

        #region Ctor
        /// <summary>
        /// Constructor
        /// </summary>
        public GammaPictureBox()
        {
            this.SizeMode = PictureBoxSizeMode.StretchImage;
        }
        #endregion

        /// <summary>
        /// Event that is fired after the image has been painted
        /// </summary>
        public event EventHandler<PaintEventArgs> AfterPaint;

        /// <summary>
        /// Our implementation overrides this to do nothing - means we
        /// don't flicker due to background erase.
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Our OnPaint implementation gamma stretches the image if necessary
        /// when drawing it.
        /// </summary>
        /// <param name="pe">The <see cref="T:System.Windows.Forms.PaintEventArgs" /> instance containing the event data.</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            ActuallyPaint(pe);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        private void ActuallyPaint(PaintEventArgs pe)
        {
            try
            {
                // Image is read once into a local so the null check, the lock and the drawing all
                // act on the same bitmap even if the UI thread swaps Image meanwhile.
                var image = Image;
                if (image != null)
                {
                    // Locks on the bitmap itself so painting never overlaps another user that
                    // locks the same image.
                    lock (image)
                    {
                        if (image.Width == 0)
                            return;
                        // Only the part of the invalidated clip that overlaps the image is drawn;
                        // the clip is mapped back to source pixels by dividing by the display
                        // scale.
                        var imgRect = ImageRectangleFromSizeMode(SizeMode);
                        var g = pe.Graphics;
                        var c = pe.ClipRectangle;
                        c.Intersect(imgRect);
                        var imgScale = (imgRect.Width * 1f / image.Width);
                        var imgScaleY = (imgRect.Height * 1f / image.Height);
                        // Bilinear is used only when shrinking and only for long exposures (100 ms
                        // or more, set per frame in DisplayFrame); otherwise nearest neighbour
                        // keeps individual pixels sharp.
                        g.InterpolationMode = (_useBilinear && imgScale < 1) ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
                        RectangleF srcRect = new RectangleF((c.X - imgRect.X) / imgScale, (c.Y - imgRect.Y) / imgScaleY,
                            c.Width / imgScale, c.Height / imgScaleY);
                        // The GDI+ stretch runs only when the levels are off their defaults and
                        // ReduceBitDepth did not already bake them into the pixels, so the stretch
                        // is never applied twice.
                        if (!_appliedCorrections &&
                            (Math.Abs(BlackPoint) > 0.0001 ||
                             Math.Abs(MidTonePoint - 0.5) > 0.01 ||
                             Math.Abs(WhitePoint - 1) > 0.01))
                        {
                            // Maps black to 0 and white to 1. Example: black 0.1, white 0.9 gives
                            // a scale of 1.25 and an offset of -0.125.
                            double scaleFactor =
                                1d / (WhitePoint - BlackPoint);
                            float offset = (float)(scaleFactor * -BlackPoint);
                            double midTone = (scaleFactor * MidTonePoint + offset);
                            // Picks the gamma that moves the stretched midtone to 0.5. Example: a
                            // stretched midtone of 0.25 gives log(0.5)/log(0.25) = 0.5.
                            float gamma = (float) (Math.Log10(.5)/Math.Log10(midTone));
                            float scale = (float)scaleFactor;
                            float[][] matrixItems =
                            {
                                new[] {scale, 0f, 0f, 0f, 0f},
                                new[] {0f, scale, 0f, 0f, 0f},
                                new[] {0f, 0f, scale, 0f, 0f},
                                new[] {0f, 0f, 0f, 1f, 0f},
                                new[] {offset, offset, offset, 0f, 1f},
                            };
                            ImageAttributes attributes = new ImageAttributes();
                            attributes.ClearColorMatrix();
                            attributes.SetColorMatrix(new ColorMatrix(matrixItems),
                                ColorMatrixFlag.Default,
                                ColorAdjustType.Bitmap);
                            attributes.SetGamma(gamma, ColorAdjustType.Bitmap);
                            // The corrected path draws the whole image into imgRect rather than
                            // only the clip region.
                            g.DrawImage(image, imgRect,
                                0f, 0f, image.Width, image.Height,
                                GraphicsUnit.Pixel, attributes);
                        }
                        else
                        {
                            g.DrawImage(image, c, srcRect, GraphicsUnit.Pixel);
                        }
                    }
                    OnAfterPaint(pe);
                }
            }
            catch (OutOfMemoryException)
            {
                // Dumps buffer state before rethrowing so the memory use behind the failure shows
                // in the log.
                Memory.BufferMonitor.Dump();
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Set first so DisplayFrame stops accepting frames. The semaphore is not disposed: a
            // frame already on its way to the UI still releases it.
            _disposed = true;
            lock (_lock)
            {
                _spareBitmap?.Dispose();
            }
            base.Dispose(disposing);
        }

        public static Rectangle DeflateRect(Rectangle rect, Padding padding)
        {
            rect.X += padding.Left;
            rect.Y += padding.Top;
            rect.Width -= padding.Horizontal;
            rect.Height -= padding.Vertical;
            return rect;
        }

        private Rectangle ImageRectangleFromSizeMode(PictureBoxSizeMode mode)
        {
            var result = DeflateRect(ClientRectangle, Padding);
            var image = Image;
            if (image != null)
            {
                switch (mode)
                {
                    case PictureBoxSizeMode.Normal:
                    case PictureBoxSizeMode.AutoSize:
                        result.Size = image.Size;
                        break;
                    case PictureBoxSizeMode.CenterImage:
                        result.X += (result.Width - image.Width) / 2;
                        result.Y += (result.Height - image.Height) / 2;
                        result.Size = image.Size;
                        break;
                    case PictureBoxSizeMode.Zoom:
                        Size imageSize = image.Size;
                        // Uses the smaller of the two ratios so the whole image fits. Example: a
                        // 1000x500 image in a 500x500 client gives 0.5, i.e. 500x250 centred
                        // vertically.
                        float num = Math.Min((float)ClientRectangle.Width / (float)imageSize.Width, (float)ClientRectangle.Height / (float)imageSize.Height);
                        result.Width = (int)((float)imageSize.Width * num);
                        result.Height = (int)((float)imageSize.Height * num);
                        result.X = (ClientRectangle.Width - result.Width) / 2;
                        result.Y = (ClientRectangle.Height - result.Height) / 2;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Black point setting
        /// </summary>
        public double BlackPoint
        {
            get => _blackPoint;
            // The three setters keep black < midtone < white with at least 0.001 between each. A
            // setter is limited by the current value of the others, so the order of assignment
            // matters when moving all three.
            set => _blackPoint = Math.Min(value, MidTonePoint - 0.001);
        }

        /// <summary>
        /// White point setting
        /// </summary>
        public double WhitePoint 
        { 
            get => _whitePoint;
            set => _whitePoint = Math.Max(value, MidTonePoint + 0.001);
        }

        /// <summary>
        /// Midtone point setting
        /// </summary>
        public double MidTonePoint 
        {
            get => _midTonePoint;
            set => _midTonePoint = Math.Max(Math.Min(value, WhitePoint - 0.001), BlackPoint + 0.001);
        }

        /// <summary>
        /// Retrives some type of control that can be displayed on the UI thread
        /// </summary>
        /// <returns></returns>
        public GammaPictureBox GetControl()
        {
            return this;
        }

        /// <summary>
        /// Invokes the action on the UI thread, asynchronously when called from another thread
        /// </summary>
        /// <param name="action"></param>
        public void BeginInvoke(Action action)
        {
            // Runs inline on the UI thread so the queued display work never waits behind itself.
            if (InvokeRequired)
                base.BeginInvoke((Delegate)action);
            else
            {
                action.Invoke();
            }
        }

        public Action<ICapturedFrame> CaptureNextFrame { get; set; }

        public void DisplayFrame([NotNull] FrameReference frameToDisplay)
        {
            // Waits only 1 ms. The semaphore is held from here until the UI thread has swapped the
            // image, so at most one frame is in flight and later frames are dropped rather than
            // queued.
            if (!_disposed && _semaphore.WaitOne(1))
            {
                try
                {
                    // Must be set before the frame is posted, since OnPaint reads it on the UI
                    // thread.
                    _useBilinear = frameToDisplay.Frame.Info.ExposureMs >= 100;
                    BeforeFrameDisplay?.Invoke(this, new FrameDisplayEventArgs(frameToDisplay.Frame));
                    Bitmap frameBitmap;
                    // ReduceBitDepth takes ownership of frameToDisplay and returns the reference
                    // to dispose here.
                    using (var reduced = ReduceBitDepth(frameToDisplay))
                    {
                        // Read once into a local so a concurrent reset cannot null it between the
                        // check and the call. The callback gets the display-reduced frame,
                        // debayered if raw, and is cleared after a single use.
                        var cb = CaptureNextFrame;
                        if (cb != null)
                        {
                            if (reduced.Frame.Debayer && reduced.Frame.Info.IsRaw)
                            {
                                using (var debayered = reduced.Frame.DebayerFrame(true).ToDisposableFrame())
                                {
                                    cb(debayered.GetImpl());
                                }
                            }
                            else
                            {
                                cb(reduced.Frame);
                            }
                            CaptureNextFrame = null;
                        }

                        lock (_lock)
                        {
                            // Takes the recycled bitmap under the lock; it is reused only if size
                            // and pixel format still match the frame, otherwise a new one is
                            // allocated.
                            frameBitmap = _spareBitmap;
                            _spareBitmap = null;
                        }

                        if (frameBitmap != null)
                        {
                            if (frameBitmap.Width != reduced.Frame.Info.Width ||
                                frameBitmap.Height != reduced.Frame.Info.Height ||
                                frameBitmap.PixelFormat != reduced.Frame.GetDisplayPixelFormat())
                            {
                                frameBitmap.Dispose();
                                frameBitmap = null;
                            }
                        }

                        if (frameBitmap != null)
                        {
                            reduced.Frame.UpdateBitmap(frameBitmap);
                        }
                        else
                        {
                            frameBitmap = reduced.Frame.GetFrameBitmap();
                        }
                    }
                    BeginInvoke(new Action(() =>
                    {
                        // once the image is drawn, make our previously drawn frame the new target
                        // for the next drawing cycle.  By doing this we relieve the capture thread of the need
                        // to allocate memory for the bitmaps that are being drawn.  This should avoid a lot of fragmentation
                        var old = Image;
                        // The previously shown bitmap becomes the spare. Any spare that was never
                        // claimed is disposed, so at most one spare exists.
                        Image = frameBitmap;
                        lock (_lock)
                        {
                            _spareBitmap?.Dispose();
                            _spareBitmap = (Bitmap)old;
                        }
                        // Released only after the image is swapped, which allows the next frame
                        // through.
                        _semaphore.Release();
                    }));
                }
                catch (Exception)
                {
                    // Without this release, an exception before BeginInvoke would block all later
                    // frames for good.
                    _semaphore.Release();
                    throw;
                }
            }
            else
            {
                // drop this frame, can't keep up
                frameToDisplay.Dispose();
            }
        }

        public event EventHandler<FrameDisplayEventArgs> BeforeFrameDisplay;

        private FrameReference ReduceBitDepth(FrameReference frameRef)
        {
            // Uses the same thresholds as ActuallyPaint; a non-default stretch is baked into the
            // frame here, which also sets _appliedCorrections.
            if (Math.Abs(BlackPoint) > 0.0001 ||
                Math.Abs(MidTonePoint - 0.5) > 0.01 ||
                Math.Abs(WhitePoint - 1) > 0.01)
            {
                var levelStretch = new Interfaces.ReciprocalLevelStretch(
                    BlackPoint, MidTonePoint, WhitePoint);
                var frame = FrameReference.Attach(frameRef.Frame.DisplayTransform(levelStretch));
                _appliedCorrections = true;
                frameRef.Dispose();
                return frame;
            }
            // Frames deeper than 8 bits are reduced to 8 for display. _appliedCorrections is left
            // as is on this path.
            if (frameRef.Frame.Info.BitDepth > 8)
            {
                var newFrame = frameRef.Frame.ChangeBitDepth(8);
                frameRef.Dispose();
                return FrameReference.Attach(newFrame);
            }
            _appliedCorrections = false;
            return frameRef;
        }

        protected virtual void OnAfterPaint(PaintEventArgs e)
        {
            AfterPaint?.Invoke(this, e);
        }

        Point IImageDisplay.Location
        {
            get => base.Location;
            set => base.Location = value;
        }

        Size IImageDisplay.Size
        {
            get => base.Size;
            set => base.Size = value;
        }
    }
}
