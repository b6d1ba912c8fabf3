/*
 * Shows captured frames by having a native Draw routine paint raw pixels onto the control's device
 * context, without using the Image property. DisplayFrame may be called from any thread: it
 * reduces deep formats to 8 bits, swaps the frame into _frame under _lock with reference counting,
 * and queues an Invalidate on the UI thread. A one-slot semaphore drops frames that arrive while
 * an earlier update is still pending. OnPaint takes its own reference to the current frame under
 * the same lock, draws it into the rectangle derived from SizeMode, and releases it. Gamma,
 * Brightness and Contrast only store their value and repaint.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class NativeGammaPictureBox : PictureBox, IImageDisplay
    {
        /// <summary>
        /// Draws the pixel data into hdc, scaled to the destination rectangle given by dx, dy, dw
        /// and dh; stride is the row length in bytes.
        /// </summary>
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Draw(IntPtr hdc, IntPtr pData,  int width, int height, int stride, int pixelFormat, int dx, int dy,int dw,int dh);

        private double _gamma = 1.0;
        private double _brightness = 1.0;
        private double _contrast = 1.0;
        private ICapturedFrame _frame;
        private readonly object _lock = new object();
        /// <summary>
        /// Initial and maximum count of 1, so at most one frame update is in flight at a time.
        /// </summary>
        private readonly Semaphore _semaphore = new Semaphore(1,1);

        public NativeGammaPictureBox()
        {
            // StretchImage matches no case in ImageRectangleFromSizeMode, so frames fill the
            // padded client area.
            this.SizeMode = PictureBoxSizeMode.StretchImage;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            //Do not call the base method or else the background will repaint every time causing flicker
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            ActuallyPaint(pe);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        private void ActuallyPaint(PaintEventArgs pe)
        {
            ICapturedFrame theFrame = null;
            // AddRef runs under the lock, so DisplayFrame cannot release the frame between reading
            // _frame and taking a reference to it.
            lock (_lock)
            {
                theFrame = _frame;
                theFrame?.AddRef();
            }
            if (theFrame == null)
            {
                return;
            }
            var imgRect = ImageRectangleFromSizeMode(this.SizeMode);
            var g = pe.Graphics;
            IntPtr hdc = g.GetHdc();
            // Debayering is switched off on the frame before its display format is read; the
            // format is forced to 8bpp indexed only if Debayer still reports true afterwards.
            if (theFrame.Debayer)
            {
                theFrame.SetDebayer(false);
            }
            var fmt = theFrame.GetDisplayPixelFormat();
            if (theFrame.Debayer)
            {
                fmt = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
            }
            // The stride assumes rows without padding: a frame 640 pixels wide at 3 bytes per
            // pixel gives 1920.
            Draw(hdc, theFrame.Buffer, theFrame.Info.Width, theFrame.Info.Height, theFrame.Info.Width*theFrame.Info.BytesPerPixel, (int)fmt, imgRect.Left, imgRect.Top, imgRect.Width, imgRect.Height);
            // The device context is handed back before the frame reference is dropped.
            g.ReleaseHdc(hdc);
            theFrame.Release();
        }

        private Rectangle ImageRectangleFromSizeMode(PictureBoxSizeMode mode)
        {
            // Starts from the client area minus Padding; Image is used only for its size, and when
            // it is null this padded area is returned unchanged.
            Rectangle rectangle = DeflateRect(ClientRectangle, Padding);
            Image image = this.Image;
            if (image != null)
            {
                switch (mode)
                {
                    case PictureBoxSizeMode.Normal:
                    case PictureBoxSizeMode.AutoSize:
                        {
                            rectangle.Size = image.Size;
                            break;
                        }
                    case PictureBoxSizeMode.CenterImage:
                        {
                            rectangle.X += (rectangle.Width - image.Width) / 2;
                            rectangle.Y += (rectangle.Height - image.Height) / 2;
                            rectangle.Size = image.Size;
                            break;
                        }
                    case PictureBoxSizeMode.Zoom:
                        {
                            Size size = image.Size;
                            // Scales by the smaller of the two ratios and centres the result in
                            // the full client area. For an 800x600 client and a 400x100 image, the
                            // ratios are 2 and 6, giving an 800x200 rectangle at y=200.
                            float num = Math.Min((float)ClientRectangle.Width / (float)size.Width, (float)ClientRectangle.Height / (float)size.Height);
                            rectangle.Width = (int)(size.Width * num);
                            rectangle.Height = (int)(size.Height * num);
                            rectangle.X = (ClientRectangle.Width - rectangle.Width) / 2;
                            rectangle.Y = (ClientRectangle.Height - rectangle.Height) / 2;
                            break;
                        }
                }
            }
            return rectangle;
        }

        public double Gamma
        {
            get { return _gamma; }
            set
            {
                _gamma = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Shrinks the rectangle by the padding on every side: 100x50 at 0,0 with padding 5 on each
        /// side becomes 90x40 at 5,5.
        /// </summary>
        public static Rectangle DeflateRect(Rectangle rect, Padding padding)
        {
            rect.X += padding.Left;
            rect.Y += padding.Top;
            rect.Width -= padding.Horizontal;
            rect.Height -= padding.Vertical;

            return rect;
        }

        public Control GetControl()
        {
            return this;
        }

        /// <summary>
        /// On the UI thread the action runs at once; otherwise it is queued with
        /// Control.BeginInvoke and this call returns without waiting.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            if (this.InvokeRequired)
            {
                base.BeginInvoke(action);
                return;
            }
            action();
        }

        public void DisplayFrame(FrameReference frameToDisplay)
        {
            // Waits at most 1 ms for the slot; if it is taken, the frame is dropped.
            if (_semaphore.WaitOne(1))
            {
                try
                {
                    // Disposing fr at the end of the using is harmless, because _frame took its
                    // own AddRef and so stays alive.
                    using (var fr = ReduceBitDepth(frameToDisplay))
                    {
                        lock (_lock)
                        {
                            if (_frame != null)
                            {
                                _frame.Release();
                            }
                            _frame = fr.Frame;
                            _frame.AddRef();
                            BeginInvoke(() =>
                            {
                                Invalidate();
                                // The slot is freed only when the queued Invalidate has run, so
                                // the next frame is accepted once this one has been handed over
                                // for painting.
                                _semaphore.Release();
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    // Frees the slot on failure, so one exception does not block every later
                    // frame.
                    _semaphore.Release();
                    throw;
                }
            }
            else
            {
                // Just discard this one, we're busy
                frameToDisplay.Dispose();
            }
        }

        /// <summary>
        /// Returns either the caller's reference or a reference to a new 8-bit copy; in the second
        /// case the original is disposed, so the caller owns only the returned reference.
        /// </summary>
        private static FrameReference ReduceBitDepth(FrameReference frameRef)
        {
            var fmt = frameRef.Frame.Info.GetPixelFormat();
            // Converts only these 16-bit-per-channel formats; any other format is returned as it
            // is.
            if (fmt == System.Drawing.Imaging.PixelFormat.Format64bppArgb
                || fmt == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale
                || fmt == System.Drawing.Imaging.PixelFormat.Format48bppRgb)
            {
                // Change to 8bpp ready for display
                var newRef = FrameReference.Attach(frameRef.Frame.ChangeBitDepth(8));
                frameRef.Dispose();
                return newRef;
            }
            return frameRef;
        }

        public double Brightness
        {
            get { return _brightness; }
            set
            {
                _brightness = value;
                Invalidate();
            }
        }

        public double Contrast
        {
            get { return _contrast; }
            set
            {
                _contrast = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The explicit interface members pass straight through to the control's own Location and
        /// Size.
        /// </summary>
        Point IImageDisplay.Location
        {
            get { return this.Location; }
            set { this.Location = value; }
        }

        Size IImageDisplay.Size
        {
            get { return this.Size; }
            set { this.Size = value; }
        }
    }
}
