/*
 * Builds small test frames. Make allocates unmanaged memory for width x height x planes samples of
 * one byte (depth up to 8) or two, and wraps it in a BufferFrame. It passes bytes times planes to
 * FrameInfo and falls back to bitDepth when effectiveBitDepth is 0. If pixels are given, it fills
 * the memory from a byte or ushort array.
 */
using System;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// Small frames over unmanaged memory that the test owns (kept for the test run).
    /// </summary>
    internal static class TestFrames
    {
        public static BufferFrame Make(int width, int height, ColourSpaceId id, int planes, int bitDepth, Array pixels = null, int effectiveBitDepth = 0)
        {
            var bytes = bitDepth <= 8 ? 1 : 2;
            var info = new FrameInfo(width, height, id, planes, bitDepth, bytes * planes, effectiveBitDepth == 0 ? bitDepth : effectiveBitDepth, false, "Test", null);
            // For the 4x2 mono 8-bit frames used here, the size is 4*2*1*1 = 8 bytes; a depth of 9
            // to 16 doubles it.
            var size = width * height * planes * bytes;
            var memory = Marshal.AllocHGlobal(size);
            var frame = new BufferFrame(info, memory, (uint)size);
            // Byte pixels are copied raw with their own length, so the array must not be longer
            // than size; ushort pixels go through the frame's CopyFrom instead.
            if (pixels is byte[] b) Marshal.Copy(b, 0, memory, b.Length);
            if (pixels is ushort[] u) frame.CopyFrom(u);
            return frame;
        }
    }
}
