/*
 * Keeps a copy of one chosen frame and blends it into later frames. Setting TakeNext makes the
 * next TransformFrame copy the buffer, raise FrameTaken with a bitmap made from it, and leave that
 * frame unchanged. Every later frame of the same byte length is mixed with the copy, weighted by
 * Opacity.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using RenreVia.Base;

namespace RenreVia.FrameTransforms
{
    /// <summary>
    /// Stop motion's transform: when asked, keeps a copy of the next frame (FrameTaken gets it as
    /// a bitmap) and from then on blends that copy into each live frame at Opacity.
    /// </summary>
    internal class OnionSkinTransform : FrameTransformBase
    {
        private byte[] _taken;

        public double Opacity { get; set; }

        /// <summary>
        /// Volatile because it is set from another thread and read on the frame thread.
        /// </summary>
        public volatile bool TakeNext;

        public int FramesTaken { get; private set; }

        public event EventHandler<Bitmap> FrameTaken;

        public override unsafe void TransformFrame(FrameInfo frameInfo, IntPtr pBuffer, int bufferLen,
            int width, int height, int bytesPerPixel, bool upsideDown)
        {
            // The length comes from the geometry, not bufferLen, and decides both the copy size
            // and whether a later frame matches.
            var length = width * height * bytesPerPixel;
            if (TakeNext)
            {
                // Cleared before the copy, so one request takes exactly one frame.
                TakeNext = false;
                _taken = new byte[length];
                Marshal.Copy(pBuffer, _taken, 0, length);
                FramesTaken++;
                using (var bitmap = ToBitmap(frameInfo, pBuffer, width, height, bytesPerPixel, upsideDown))
                    FrameTaken?.Invoke(this, bitmap);
                // The taken frame itself is passed on unblended.
                return;
            }
            // A local copy, so a frame taken during this loop does not replace the array midway.
            var taken = _taken;
            if (taken == null || taken.Length != length || Opacity <= 0)
                return;
            var p = (byte*)pBuffer;
            // Example: Opacity 0.25 gives weight 64; a pixel of 100 with a taken value of 200
            // becomes (100*192+200*64)>>8 = 125.
            var weight = (int)(Opacity * 256);
            for (var i = 0; i < length; i++)
                p[i] = (byte)((p[i] * (256 - weight) + taken[i] * weight) >> 8);
        }

        private static Bitmap ToBitmap(FrameInfo info, IntPtr pBuffer, int width, int height, int bytesPerPixel, bool upsideDown)
        {
            var format = bytesPerPixel == 4 ? PixelFormat.Format32bppRgb
                : bytesPerPixel == 3 ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed;
            var bitmap = BufferFrame.CreateBitmap(width, height, format);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            var row = new byte[width * bytesPerPixel];
            for (var y = 0; y < height; y++)
            {
                // When upsideDown is set, rows are read in reverse so the bitmap comes out top
                // first.
                var source = upsideDown ? height - 1 - y : y;
                // Copied one row at a time because the bitmap's stride can be wider than width
                // times bytes per pixel.
                Marshal.Copy(pBuffer + source * row.Length, row, 0, row.Length);
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            return pixelFormat == PixelFormat.Format8bppIndexed || pixelFormat == PixelFormat.Format24bppRgb
                || pixelFormat == PixelFormat.Format32bppRgb || pixelFormat == PixelFormat.Format32bppArgb;
        }

        public override void SetROIRect(Rectangle value)
        {
        }

        public override bool SupportsROI => false;
        public override bool RequiresROI => false;
        public override bool AltersImage => true;
        /// <summary>
        /// Marked as end of chain, so it reports that the blend should be the last step.
        /// </summary>
        public override bool IsEndOfChainTransform => true;
        public override bool IsFocusScore => false;

        public override void SetActive(bool isActive)
        {
        }
    }
}
