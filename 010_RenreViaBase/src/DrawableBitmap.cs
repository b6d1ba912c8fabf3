/*
 * Lets GDI+ drawing change a frame's pixels. The constructor takes a buffer lease and then either
 * maps a bitmap straight onto the frame memory or renders the frame into a separate bitmap,
 * keeping a byte copy of that render. Dispose compares the bitmap with the copy, writes only the
 * changed pixels back through WriteElement, and then frees the bitmap and the lease. The lease is
 * held for the object's whole lifetime because the bitmap or the write-back uses frame memory
 * until Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace RenreVia.Base
{
    /// <summary>
    /// A bitmap that can be drawn on, standing for a frame. Frames of 8-bit RGB pixels with four
    /// planes are drawn on in place; any other frame gets a 24bpp copy, and on Dispose the pixels that drawing
    /// changed are written back into the frame (as the brightest channel, scaled to the frame's
    /// bit depth, for mono and raw frames).
    /// </summary>
    public sealed class DrawableBitmap : IDisposable
    {
        private readonly ICapturedFrame _frame;
        private readonly IBufferAccessLease _lease;
        private readonly Bitmap _bitmap;
        private readonly byte[] _original;
        private bool _disposed;

        internal DrawableBitmap(ICapturedFrame frame)
        {
            _frame = frame;
            var info = frame.Info;
            _lease = frame.GetBufferLease();
            // Only 32bpp is drawn on in place: libgdiplus (Mono) cannot draw on a 24bpp bitmap
            // over memory it does not own.
            if (info.BytesPerPixelElement == 1 && info.ColorPlanes == 4)
            {
                // No copy is kept on this path, so _original stays null and Dispose skips the
                // write-back, since drawing already lands in the frame.
                _bitmap = new Bitmap(info.Width, info.Height, info.Stride, PixelFormat.Format32bppRgb, _lease.Buffer);
            }
            else
            {
                _bitmap = new Bitmap(info.Width, info.Height, PixelFormat.Format24bppRgb);
                // _original holds the rendered bitmap, not the frame data, so WriteBack can tell
                // which pixels the drawing touched.
                _original = CopyFrameInto(_bitmap);
            }
        }

        public Bitmap GetBitmap() => _bitmap;

        public Graphics GetGraphics() => Graphics.FromImage(_bitmap);

        private unsafe byte[] CopyFrameInto(Bitmap bitmap)
        {
            var info = _frame.Info;
            // Scales samples down to 8 bits. For a 12-bit frame the shift is 4, so 4095 becomes
            // 255 and 2048 becomes 128. Frames of 8 bits or fewer are copied without a shift.
            var shift = Math.Max(0, info.BitDepth - 8);
            var planes = info.ColorPlanes;
            var bd = bitmap.LockBits(new Rectangle(0, 0, info.Width, info.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (var y = 0; y < info.Height; y++)
                {
                    var dst = (byte*)bd.Scan0 + y * bd.Stride;
                    for (var x = 0; x < info.Width; x++)
                    {
                        for (var c = 0; c < 3; c++)
                        {
                            // A mono frame fills all three bitmap channels from plane 0, which
                            // gives grey.
                            var plane = planes == 1 ? 0 : c;
                            dst[x * 3 + c] = (byte)Math.Min(255, ReadElement(y, x, plane) >> shift);
                        }
                    }
                }
                // The copy is taken while the bits are still locked and uses the bitmap's own
                // stride, so its indices match the ones WriteBack computes.
                var copy = new byte[bd.Stride * info.Height];
                System.Runtime.InteropServices.Marshal.Copy(bd.Scan0, copy, 0, copy.Length);
                return copy;
            }
            finally
            {
                bitmap.UnlockBits(bd);
            }
        }

        private unsafe int ReadElement(int y, int x, int plane)
        {
            var info = _frame.Info;
            // Planes are interleaved per pixel. For width 640 and 3 planes, plane 1 of pixel x 2,
            // y 1 is at (1*640+2)*3+1 = 1927, counted in bytes or in 16-bit elements according to
            // BytesPerPixelElement.
            var index = (y * info.Width + x) * info.ColorPlanes + plane;
            if (info.BytesPerPixelElement == 1)
                return ((byte*)_lease.Buffer)[index];
            return ((ushort*)_lease.Buffer)[index];
        }

        private unsafe void WriteElement(int y, int x, int plane, int value)
        {
            var info = _frame.Info;
            var index = (y * info.Width + x) * info.ColorPlanes + plane;
            if (info.BytesPerPixelElement == 1)
                ((byte*)_lease.Buffer)[index] = (byte)value;
            else
                ((ushort*)_lease.Buffer)[index] = (ushort)value;
        }

        private unsafe void WriteBack()
        {
            var info = _frame.Info;
            var shift = Math.Max(0, info.BitDepth - 8);
            // Clamps values to the frame's range. At 12 bits max is 4095, and a channel value of
            // 255 shifted by 4 gives 4080.
            var max = (1 << info.BitDepth) - 1;
            var bd = _bitmap.LockBits(new Rectangle(0, 0, info.Width, info.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (var y = 0; y < info.Height; y++)
                {
                    var src = (byte*)bd.Scan0 + y * bd.Stride;
                    var rowStart = y * bd.Stride;
                    for (var x = 0; x < info.Width; x++)
                    {
                        var o = rowStart + x * 3;
                        // Pixels that still equal the render are skipped, so untouched pixels keep
                        // their full-precision values and are not replaced by the 8-bit copy.
                        if (src[x * 3] == _original[o] && src[x * 3 + 1] == _original[o + 1] && src[x * 3 + 2] == _original[o + 2])
                            continue;
                        if (info.ColorPlanes == 1)
                        {
                            // Takes the brightest channel, so a line drawn in any colour still
                            // shows on a mono frame.
                            var v = Math.Max(src[x * 3], Math.Max(src[x * 3 + 1], src[x * 3 + 2]));
                            WriteElement(y, x, 0, Math.Min(max, v << shift));
                        }
                        else
                        {
                            // On a four-plane frame the fourth plane is left unchanged.
                            for (var c = 0; c < Math.Min(3, info.ColorPlanes); c++)
                                WriteElement(y, x, c, Math.Min(max, src[x * 3 + c] << shift));
                        }
                    }
                }
            }
            finally
            {
                _bitmap.UnlockBits(bd);
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            try
            {
                if (_original != null)
                    WriteBack();
            }
            finally
            {
                // These calls sit in finally so the bitmap and lease are freed even if the
                // write-back throws. The bitmap goes first because an in-place bitmap points into
                // the leased memory.
                _bitmap.Dispose();
                _lease.Dispose();
            }
        }
    }
}
