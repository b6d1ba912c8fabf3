/*
 * SerFileWriter is checked with 12-bit Bayer RGGB frames, one row high, stored in two bytes per
 * sample. Start initialises a writer through ExactFileNameProvider for a given width. The tests
 * then check the header, sample data and trailer, LimitFrameCount on the raw-buffer overload, and
 * that a frame of another width is refused. Every writer is finished and disposed, even after an
 * expected exception.
 */
using System;
using System.IO;
using System.Text;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class SerFileWriterTests
    {
        private static SerFileWriter Start(string path, int width)
        {
            var writer = new SerFileWriter();
            // The arguments are width, height 1, 2 bytes per element, 12 bits and 1 plane.
            writer.Initialize(new ExactFileNameProvider(path), ColourSpaceId.Bayer_RGGB, width, 1, 2, 12, 1, "Test");
            return writer;
        }

        private static string NewPath() => Path.Combine(Path.GetTempPath(), "rv-ser-" + Guid.NewGuid().ToString("N"), "video.ser");

        [Fact]
        public void HeaderFramesAndTrailerAreWritten()
        {
            var path = NewPath();
            var writer = Start(path, 2);
            writer.WriteFrame(FrameReference.Attach(TestFrames.Make(2, 1, ColourSpaceId.Bayer_RGGB, 1, 16, new ushort[] { 1, 4095 }, 12)));
            writer.WriteFrame(FrameReference.Attach(TestFrames.Make(2, 1, ColourSpaceId.Bayer_RGGB, 1, 16, new ushort[] { 7, 8 }, 12)));
            writer.Finish();
            writer.Dispose();

            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                // A 14-byte file id comes first, followed by 32-bit fields; the fields read and
                // discarded are not checked.
                Assert.Equal("LUCAM-RECORDER", Encoding.ASCII.GetString(r.ReadBytes(14)));
                r.ReadInt32();
                Assert.Equal(8, r.ReadInt32()); // RGGB
                r.ReadInt32();
                // Width 2, height 1, bit depth 12, and a frame count of 2, which matches the two
                // frames written before Finish.
                Assert.Equal(2, r.ReadInt32());
                Assert.Equal(1, r.ReadInt32());
                Assert.Equal(12, r.ReadInt32());
                Assert.Equal(2, r.ReadInt32());
                // The header is 178 bytes, and the frames follow it directly.
                r.BaseStream.Seek(178, SeekOrigin.Begin);
                // BinaryReader reads little-endian. The 12-bit samples come back as given, 4095
                // unshifted.
                Assert.Equal(new ushort[] { 1, 4095, 7, 8 }, new[] { r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16() });
                // 178 header bytes, plus 2 frames of 2 pixels of 2 bytes (8 bytes), plus a trailer
                // of one 8-byte timestamp per frame (16 bytes).
                Assert.Equal(178 + 8 + 2 * 8, r.BaseStream.Length);
            }
        }

        [Fact]
        public void ALimitOfTwoWritesTwoFramesFromRawBuffers()
        {
            var writer = Start(NewPath(), 2);
            writer.LimitFrameCount = 2;
            for (var i = 0; i < 3; i++)
            {
                var frame = TestFrames.Make(2, 1, ColourSpaceId.Bayer_RGGB, 1, 16, new ushort[] { 1, 2 }, 12);
                // The buffer, size and info overload is used. The third write is over the limit
                // and is expected to be dropped without an exception.
                writer.WriteFrame(frame.Buffer, (int)frame.BufferSize, frame.Info);
            }
            Assert.Equal(2, writer.WrittenFrameCount);
            writer.Finish();
            writer.Dispose();
        }

        [Fact]
        public void AFrameOfAnotherSizeIsRefused()
        {
            var writer = Start(NewPath(), 4);
            var frame = TestFrames.Make(2, 1, ColourSpaceId.Bayer_RGGB, 1, 16, new ushort[] { 1, 2 }, 12);
            // A 2-pixel-wide frame sent to a writer set up for width 4 is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => writer.WriteFrame(FrameReference.Attach(frame)));
            writer.Finish();
            writer.Dispose();
        }
    }
}
