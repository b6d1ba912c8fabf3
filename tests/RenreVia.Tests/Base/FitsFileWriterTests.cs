/*
 * One frame at a time is written to FITS through FitsFileWriter into a fresh temp folder. The
 * file's raw bytes are then searched for header cards and the first samples. Write runs
 * Initialize, WriteFrame, Finish and Dispose in that order before the file is read. Card reads the
 * 36 cards of 80 characters in the first 2880-byte header block. BigEndian decodes signed
 * big-endian integers, which is how the sample offsets are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class FitsFileWriterTests
    {
        private static byte[] Write(BufferFrame frame)
        {
            var info = frame.Info;
            // The folder does not exist yet, so reading the file afterwards only works if the
            // writer creates it.
            var path = Path.Combine(Path.GetTempPath(), "rv-fits-" + Guid.NewGuid().ToString("N"), "frame.fits");
            var writer = new FitsFileWriter();
            writer.Initialize(new ExactFileNameProvider(path), info.ColourSpaceId, info.Width, info.Height, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes, "Test");
            writer.WriteFrame(FrameReference.Attach(frame));
            writer.Finish();
            writer.Dispose();
            return File.ReadAllBytes(path);
        }

        private static string Card(byte[] file, string key)
        {
            // A FITS header block is 2880 bytes. The tests assume the header fits in one block, so
            // data starts at offset 2880.
            var header = Encoding.ASCII.GetString(file, 0, 2880);
            // The key is padded to eight columns, so "NAXIS1" cannot match a card for another key
            // that merely starts with it. First throws if no card matches.
            var card = Enumerable.Range(0, 36).Select(i => header.Substring(i * 80, 80)).First(c => c.StartsWith(key.PadRight(8)));
            // The value starts at column 10, after "= ", and ends at any '/' comment. String
            // values keep their quotes and padding, as in "'Jupiter '".
            return card.Substring(10).Split('/')[0].Trim();
        }

        private static long BigEndian(byte[] file, int offset, int bytes)
        {
            // Only the first byte is read as signed, so it carries the sign. Bytes 00 80 give 128,
            // and FF FE give -2.
            long v = (sbyte)file[offset];
            for (var i = 1; i < bytes; i++) v = (v << 8) | file[offset + i];
            return v;
        }

        [Fact]
        public void EightBitMonoIsWrittenAs16BitWithSamplesAtTheTop()
        {
            var frame = TestFrames.Make(3, 2, ColourSpaceId.Mono, 1, 8, new byte[] { 0, 1, 2, 3, 4, 255 });
            // 250 ms is checked as EXPTIME 0.25, that is, in seconds.
            frame.Info.ExposureMs = 250;
            frame.Info.ExtendedFrameData.Target = "Jupiter"; // [FitsHeader("OBJECT")]
            frame.Info.ExtendedFrameData.LiveStackPauseReason = "Paused"; // text with no header of its own
            var file = Write(frame);
            Assert.Equal("0.25", Card(file, "EXPTIME"));
            Assert.Equal("'Jupiter '", Card(file, "OBJECT"));
            Assert.Equal("16", Card(file, "BITPIX"));
            Assert.Equal("3", Card(file, "NAXIS1"));
            Assert.Equal("2", Card(file, "NAXIS2"));
            // Pixel 1 sits at 2880 + 2 and pixel 5 at 2880 + 10. An 8-bit sample is shifted left
            // by 7, so 255 becomes 32640, which still fits a signed 16-bit sample.
            Assert.Equal(1 << 7, BigEndian(file, 2880 + 2, 2));
            Assert.Equal(255 << 7, BigEndian(file, 2880 + 10, 2));
        }

        [Fact]
        public void FullSixteenBitDataGoesTo32BitSamples()
        {
            var file = Write(TestFrames.Make(2, 1, ColourSpaceId.Mono, 1, 16, new ushort[] { 65535, 1 }));
            Assert.Equal("32", Card(file, "BITPIX"));
            // 16-bit data is shifted left by 15 into 32-bit samples: 65535 becomes 2147450880,
            // under the signed 32-bit maximum.
            Assert.Equal(65535L << 15, BigEndian(file, 2880, 4));
            Assert.Equal(1L << 15, BigEndian(file, 2884, 4));
        }
    

        [Fact]
        public void ColourIsWrittenAsThreePlanesInRedGreenBlueOrder()
        {
            // One pixel stored B, G, R = 1, 2, 3.
            var file = Write(TestFrames.Make(1, 1, ColourSpaceId.RGB, 3, 8, new byte[] { 1, 2, 3 }));
            Assert.Equal("3", Card(file, "NAXIS3"));
            // Each plane holds one pixel of two bytes, so the planes start at 2880, 2882 and 2884.
            // They come out red, green, blue: 3, 2, 1, each shifted by 7.
            Assert.Equal(new long[] { 3 << 7, 2 << 7, 1 << 7 }, new[] { BigEndian(file, 2880, 2), BigEndian(file, 2882, 2), BigEndian(file, 2884, 2) });
        }
    }
}
