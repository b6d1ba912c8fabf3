using System;
using System.Runtime.InteropServices;

namespace RenreVia.Base
{
    /// <summary>
    /// Memory moves and fills done in managed code (they behave like kernel32's RtlMoveMemory and
    /// RtlFillMemory, so they also work where kernel32 is absent), and the debayer routines of the
    /// product's own frameflt library.
    /// </summary>
    public static partial class NativeMethods
    {
        /// <summary>
        /// Copies length bytes from src to dest; the areas may overlap.
        /// </summary>
        public static void RtlMoveMemory(IntPtr dest, IntPtr src, uint length)
        {
            Move(dest, src, length);
        }

        /// <summary>
        /// Copies at most destLength bytes: length bytes are asked for, but a longer source is
        /// cut short at the size of the destination.
        /// </summary>
        public static void RtlMoveMemory(IntPtr dest, IntPtr src, uint destLength, uint length)
        {
            Move(dest, src, Math.Min(destLength, length));
        }

        /// <summary>
        /// Copies length bytes with no bounds check; the caller vouches for both areas.
        /// </summary>
        public static void RtlMoveMemoryUnchecked(IntPtr dest, IntPtr src, long length)
        {
            Move(dest, src, length);
        }

        /// <summary>
        /// memmove: a forward copy, except when dest lies inside the source area, where the copy
        /// runs backwards so that no source byte is overwritten before it is read.
        /// </summary>
        private static unsafe void Move(IntPtr dest, IntPtr src, long length)
        {
            if (length <= 0 || dest == src)
                return;
            var d = (byte*)dest.ToPointer();
            var s = (byte*)src.ToPointer();
            if (d <= s || d >= s + length)
            {
                System.Buffer.MemoryCopy(s, d, length, length);
                return;
            }
            var words = length / 8;
            var tail = length % 8;
            for (var i = length - 1; i >= length - tail; i--)
                d[i] = s[i];
            var dw = (ulong*)d;
            var sw = (ulong*)s;
            for (var i = words - 1; i >= 0; i--)
                dw[i] = sw[i];
        }

        /// <summary>
        /// Sets length bytes at dest to fill.
        /// </summary>
        public static unsafe void RtlFillMemory(IntPtr dest, int length, byte fill)
        {
            var p = (byte*)dest.ToPointer();
            // Whole 8-byte words first, then the tail byte by byte.
            ulong pattern = fill * 0x0101010101010101UL;
            var words = length / 8;
            var pw = (ulong*)p;
            for (var i = 0; i < words; i++)
                pw[i] = pattern;
            for (var i = words * 8; i < length; i++)
                p[i] = fill;
        }

        // Debayer a raw frame (colourSpaceId is a ColourSpaceId Bayer value) into an RGB target.
        // Debayer8 and Debayer16 write 32bpp and 64bpp pixels; the ToRGB variants 24bpp and 48bpp.
        // The Signed variants read signed 16-bit samples.
        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Debayer8(int width, int height, int colourSpaceId, IntPtr target, int targetStride, IntPtr source, int sourceStride);

        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Debayer8ToRGB24(int width, int height, int colourSpaceId, IntPtr target, int targetStride, IntPtr source, int sourceStride);

        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Debayer16(int width, int height, int colourSpaceId, IntPtr target, int targetStride, IntPtr source, int sourceStride);

        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Debayer16ToRGB48(int width, int height, int colourSpaceId, IntPtr target, int targetStride, IntPtr source, int sourceStride);

        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Debayer16Signed(int width, int height, int colourSpaceId, IntPtr target, int targetStride, IntPtr source, int sourceStride);

        [DllImport("frameflt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Debayer16ToRGB48Signed(int width, int height, int colourSpaceId, IntPtr target, int targetStride, IntPtr source, int sourceStride);
    }
}
