/*
 * Shows frames through an IBitmapFrameDisplay and reuses bitmaps between frames. The bitmap that
 * DisplayBitmap hands back is kept as a spare. The next frame is written into that spare when its
 * width, height and pixel format match, and otherwise a fresh bitmap is made. The spare is
 * exchanged under a lock because SinkFrameToUI runs on the base class's worker task while
 * FrameToBitmap runs on the thread that delivers frames.
 */
using RenreVia.Base.Interfaces;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace RenreVia.Base
{
    public class DisplayFrameSink : DisplayFrameSinkBase<Bitmap>
    {
        private Bitmap _spareBitmap = null;
        private readonly object _lock = new object();

        private IBitmapFrameDisplay BitmapFrameDisplay => _frameDisplay as IBitmapFrameDisplay;

        protected override async Task SinkFrameToUI(Bitmap frameBitmap, Size imageSize)
        {
            // The returned bitmap becomes the new spare, and any older spare is disposed first, so
            // at most one spare is held.
            var newSpare = await BitmapFrameDisplay.DisplayBitmap(frameBitmap, imageSize, _useBilinear);
            lock (_lock)
            {
                _spareBitmap?.Dispose();
                _spareBitmap = newSpare;
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                _spareBitmap?.Dispose();
            }

            base.Dispose(disposing);

        }

        protected override ICapturedFrame GetDisplayedFrameImpl()
        {
            using (var l = BitmapFrameDisplay.GetBitmapLease())
            {
                // No lease means there is no displayed bitmap, so the method falls through and
                // returns null.
                if (l != null)
                    return new BufferFrame(l.Bitmap, _cameraName, false);
            }

            return null;
        }

        protected override Bitmap FrameToBitmap(FrameReference frameRef)
        {
            Bitmap dispBitmap = null;
            lock (_lock)
            {
                // Taking the spare and clearing the field in one locked step means SinkFrameToUI
                // or Dispose cannot dispose it while it is being filled.
                dispBitmap = _spareBitmap;
                _spareBitmap = null;
            }

            if (dispBitmap != null)
            {
                if( dispBitmap.Width != frameRef.Frame.Info.Width ||
                    dispBitmap.Height != frameRef.Frame.Info.Height ||
                    dispBitmap.PixelFormat != frameRef.Frame.GetDisplayPixelFormat())
                {
                    dispBitmap.Dispose();
                    dispBitmap = null;
                }
            }

            if (dispBitmap != null)
            {
                frameRef.Frame.UpdateBitmap(dispBitmap);
            }
            else 
                dispBitmap = frameRef.Frame.GetFrameBitmap();

            return dispBitmap;
        }
    }
}
