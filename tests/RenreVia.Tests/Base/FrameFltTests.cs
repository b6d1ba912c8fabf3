/*
 * Calls into the native frame library are exercised through the program's own classes. Debayer
 * classes are found by name in the assembly that holds RGBDeBayerBase and run against a 4x4 mosaic
 * from Mosaic, where every pixel must come out as its sites' colour. The DirectShow writer's
 * non-public nested Flip is reached by reflection and must reverse the row order of an unmanaged
 * buffer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// The native frame library (libframeflt.so) through the program's own callers.
    /// </summary>
    public class FrameFltTests
    {
        private static Array Mosaic(string sites, int bitDepth)
        {
            // i / 4 is the row and i % 2 the column's parity, so (row % 2) * 2 + column % 2 picks
            // one of the four pattern letters. For example, i = 5 gives index 3, which is 'B' for
            // RGGB, so the value is 50.
            var values = Enumerable.Range(0, 16).Select(i => sites[(i / 4 % 2) * 2 + i % 2])
                .Select(s => s == 'R' ? 200 : s == 'G' ? 100 : 50).ToArray();
            return bitDepth == 8 ? (Array)values.Select(v => (byte)v).ToArray() : values.Select(v => (ushort)(v * 256)).ToArray();
        }

        /// <summary>
        /// A 4x4 mosaic with red sites 200, green 100 and blue 50 debayers to that colour (B, G, R)
        /// everywhere, through UnmanagedDebayer8 (32 and 24 bpp), UnmanagedDebayer16 (48 and 64 bpp),
        /// UnmanagedDebayer16Signed (48 bpp) and OpenCVDebayer8.
        /// </summary>
        [Theory]
        [InlineData(ColourSpaceId.Bayer_RGGB, "RGGB")]
        [InlineData(ColourSpaceId.Bayer_GRBG, "GRBG")]
        [InlineData(ColourSpaceId.Bayer_GBRG, "GBRG")]
        [InlineData(ColourSpaceId.Bayer_BGGR, "BGGR")]
        public void EachNativeDebayerGivesTheColourOfItsSites(ColourSpaceId pattern, string sites)
        {
            // Each entry is the class name, the bit depth and the planes per output pixel, 3 or 4.
            var jobs = new[]
            {
                ("UnmanagedDebayer8", 8, 4), ("UnmanagedDebayer8", 8, 3), ("UnmanagedDebayer16", 16, 3), ("OpenCVDebayer8", 8, 3),
                ("UnmanagedDebayer16", 16, 4), ("UnmanagedDebayer16Signed", 16, 3)
            };
            foreach (var (name, bitDepth, planes) in jobs)
            {
                var source = TestFrames.Make(4, 4, pattern, 1, bitDepth, Mosaic(sites, bitDepth));
                var target = TestFrames.Make(4, 4, ColourSpaceId.RGB, planes, bitDepth);
                // The constructor is found at run time and takes the source frame and a
                // FrameDebayerTarget wrapping the output frame.
                var type = typeof(RGBDeBayerBase).Assembly.GetType("RenreVia.Base." + name);
                ((RGBDeBayerBase)Activator.CreateInstance(type, source, new FrameDebayerTarget(target))).Execute();

                var values = bitDepth == 8 ? target.ToBytes().Select(b => (int)b).ToArray() : target.ToUshorts().Select(u => u / 256).ToArray();
                // Pixels are stepped by the plane count. Only the first three values of each
                // pixel, B, G, R = 50, 100, 200, are checked, so a fourth plane is not tested.
                for (var p = 0; p < 16; p++)
                    Assert.True(new[] { 50, 100, 200 }.SequenceEqual(values.Skip(p * planes).Take(3)), $"{name} {planes} planes, pixel {p}");
            }
        }

        [Fact]
        public void FlipTurnsTheRowsOfADirectShowSampleUpsideDown()
        {
            // Six bytes make three rows of two; after the flip the rows come back in reverse
            // order.
            var rows = new byte[] { 1, 2, 3, 4, 5, 6 };
            // Flip works on native memory, so the bytes are copied to an unmanaged buffer and
            // copied back after the call.
            var buffer = Marshal.AllocHGlobal(rows.Length);
            Marshal.Copy(rows, 0, buffer, rows.Length);
            var flip = typeof(AviDirectShowFileWriter).GetNestedType("NativeMethods", System.Reflection.BindingFlags.NonPublic).GetMethod("Flip");
            flip.Invoke(null, new object[] { buffer, 2, 3 });
            Marshal.Copy(buffer, rows, 0, rows.Length);
            Marshal.FreeHGlobal(buffer);
            Assert.Equal(new byte[] { 5, 6, 3, 4, 1, 2 }, rows);
        }
    }
}
