/*
 * Records the same two 4x2 mono 8-bit frames through an AVI writer and an ADV writer, then checks
 * the bytes on disk. Record gives each writer a path in a new temp directory and writes two frames
 * whose first byte is the frame number. It calls Finish and Dispose before returning the path, so
 * the file is complete when it is read. The AVI test parses the RIFF header by offset. The ADV
 * test reads the header fields in order, discarding those it does not check.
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
    /// <summary>
    /// AVI (the older AviFile writer) and ADV recordings of two test frames, read back.
    /// </summary>
    public class VideoFileWriterTests
    {
        private static string Record(ICaptureFileWriter writer, string extension)
        {
            // A fresh GUID-named directory per recording keeps parallel or repeated runs from
            // sharing a file.
            var path = Path.Combine(Path.GetTempPath(), "rv-video-" + Guid.NewGuid().ToString("N"), "video." + extension);
            writer.Initialize(new ExactFileNameProvider(path), ColourSpaceId.Mono, 4, 2, 1, 8, 1, "Test");
            for (byte f = 1; f <= 2; f++)
                writer.WriteFrame(FrameReference.Attach(TestFrames.Make(4, 2, ColourSpaceId.Mono, 1, 8, new byte[] { f, 2, 3, 4, 5, 6, 7, 8 })));
            writer.Finish();
            writer.Dispose();
            return path;
        }

        [Fact]
        public void AviHoldsARiffMovieOfBothFrames()
        {
            // The older AviFileWriter is internal (the chooser offers AviDirectShowFileWriter for AVI).
            var type = typeof(FileWriterBase).Assembly.GetType("RenreVia.Base.FileWriters.AviFileWriter");
            // Passing true to CreateInstance allows a non-public constructor, which a writer
            // reached only by reflection needs.
            var writer = (ICaptureFileWriter)Activator.CreateInstance(type, true);
            var file = File.ReadAllBytes(Record(writer, "avi"));
            var text = Encoding.ASCII.GetString(file);
            Assert.Equal("RIFF", text.Substring(0, 4));
            Assert.Equal("AVI ", text.Substring(8, 4));
            // The RIFF size field counts everything after the tag and the size itself, so a file
            // of N bytes stores N - 8.
            Assert.Equal(file.Length - 8, BitConverter.ToInt32(file, 4));
            var avih = text.IndexOf("avih", StringComparison.Ordinal);
            // avih + 8 skips the chunk's four-letter id and its 4-byte length; the total-frames,
            // width and height fields then sit 16, 32 and 36 bytes into the header.
            Assert.Equal(2, BitConverter.ToInt32(file, avih + 8 + 16)); // dwTotalFrames
            Assert.Equal(4, BitConverter.ToInt32(file, avih + 8 + 32)); // dwWidth
            Assert.Equal(2, BitConverter.ToInt32(file, avih + 8 + 36)); // dwHeight
        }

        [Fact]
        public void AdvRecordsTheFrameSizeAndCount()
        {
            using (var r = new BinaryReader(File.OpenRead(Record(new AdvFileWriter(), "adv"))))
            {
                Assert.Equal("RVADVSTD", Encoding.ASCII.GetString(r.ReadBytes(8)));
                // These reads only advance past fields the test does not check; the order and
                // widths of the reads must match the writer's header layout or the later asserts
                // read the wrong bytes.
                r.ReadInt32();
                r.ReadInt64();
                Assert.Equal(2, r.ReadInt32());
                r.ReadInt64();
                r.ReadByte();
                Assert.Equal(4, r.ReadUInt16());
                Assert.Equal(2, r.ReadUInt16());
            }
        }
    }
}
