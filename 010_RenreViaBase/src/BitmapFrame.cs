/*
 * Wraps a Bitmap as a captured frame whose info records its size and colour space. GetRawFrame
 * copies the pixels into a RawFrame; GetFrameBitmap hands the bitmap to the caller, after which
 * Dispose skips it and GetRawFrame throws, so the raw frame must be taken first.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace RenreVia.Base
{
    public class BitmapFrame : ICapturedFrame
    {
        private Bitmap _bitmap;
        public BitmapFrame(Bitmap bitmap, ColourSpaceId colourSpace)
        {
            _bitmap = bitmap;
            Info = new RawFrameInfo{ColourSpace = colourSpace, Width = bitmap.Width, Height = bitmap.Height};
        }

        public void Dispose()
        {
            if (_bitmap != null)
                _bitmap.Dispose();
        }

        public Bitmap GetFrameBitmap()
        {
            var ret = _bitmap;
            // Clearing the field passes ownership, so Dispose will not free the returned bitmap.
            _bitmap = null;
            return ret;
        }

        public IRawFrame GetRawFrame()
        {
            if (_bitmap == null) throw new InvalidOperationException("Must get raw frame before getting the bitmap");
                Rectangle boundsRect = new Rectangle(0, 0, _bitmap.Width, _bitmap.Height);
                var bits = _bitmap.LockBits(boundsRect, ImageLockMode.ReadOnly, _bitmap.PixelFormat);
                // Copies Stride times Height bytes, so any row padding is copied too.
                var f = RawFrame.CopyFrom(bits.Scan0, bits.Stride*_bitmap.Height, Info);
                _bitmap.UnlockBits(bits);
                return f;
        }

        private RawFrameInfo Info { get; set; }
    }
}
