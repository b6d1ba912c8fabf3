/*
 * Checks FrameUnpacker's 12-bit path. Six packed bytes for a 2x2 frame are copied into unmanaged
 * memory, unpacked, and read back as four values shifted left by four bits. The input buffer is
 * freed before UnpackedData is read, so the results must live in the unpacker's own memory. A call
 * with a 5-byte length must throw InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;
using RenreVia.Cameras.Basler;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>Basler 12-bit packed data (two pixels in three bytes) unpacked to 16-bit values.</summary>
    public class BaslerFrameUnpackerTests
    {
        [Fact]
        public void TwelveBitPackedPixelsBecomeLeftAlignedSixteenBitValues()
        {
            // 0xABD and 0xEFC packed as [AB][CD][EF]; 0x123 and 0x456 as [12][63][45]
            var packed = new byte[] { 0xAB, 0xCD, 0xEF, 0x12, 0x63, 0x45 };
            using (var unpacker = new FrameUnpacker(2, 2, 12))
            {
                var p = Marshal.AllocHGlobal(packed.Length);
                try
                {
                    Marshal.Copy(packed, 0, p, packed.Length);
                    unpacker.UnpackData(p, packed.Length);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
                var values = new short[4];
                // The values are read as short and converted to ushort, because the left-aligned
                // results exceed short's range.
                Marshal.Copy(unpacker.UnpackedData, values, 0, 4);
                // Left alignment multiplies each 12-bit value by 16: 0xABD becomes 0xABD0 and
                // 0x456 becomes 0x4560.
                Assert.Equal(new ushort[] { 0xABD0, 0xEFC0, 0x1230, 0x4560 }, Array.ConvertAll(values, v => (ushort)v));
                Assert.Throws<InvalidOperationException>(() => unpacker.UnpackData(IntPtr.Zero, 5));
            }
        }
    }
}
