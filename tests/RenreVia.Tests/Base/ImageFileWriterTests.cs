/*
 * Still-image writers are checked end to end. Write runs Initialize, WriteFrame, Finish and
 * Dispose into a fresh temp folder and returns the path, which is read back with FrameLoader or a
 * GDI+ Bitmap. HistogramWriterTests calls WriteHistogram between WriteFrame and Finish and checks
 * the CSV it leaves. ArrayFill fills a byte array in place so pixel data can be built inline.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// Still image files (PNG and TIFF through OpenCV, JPEG through GDI+) written from a frame and read back.
    /// </summary>
    public class ImageFileWriterTests
    {
        private static string Write(FileWriterBase writer, BufferFrame frame, string extension)
        {
            var info = frame.Info;
            // A new folder per call keeps runs from reading each other's files; the writer is left
            // to create it.
            var path = Path.Combine(Path.GetTempPath(), "rv-image-" + Guid.NewGuid().ToString("N"), "frame." + extension);
            writer.Initialize(new ExactFileNameProvider(path), info.ColourSpaceId, info.Width, info.Height, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes, "Test");
            writer.WriteFrame(FrameReference.Attach(frame));
            writer.Finish();
            writer.Dispose();
            return path;
        }

        [Fact]
        public void SixteenBitMonoPngReadsBackUnchanged()
        {
            // 0 and 65535 cover both ends of the range. Equality after loading means nothing was
            // scaled on the way out or in.
            var pixels = new ushort[] { 0, 1000, 40000, 65535 };
            var path = Write(new PngFileWriter(), TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 16, pixels), "png");
            // Each loaded frame is released once the check is done.
            var frame = FrameLoader.Load(path);
            Assert.Equal(pixels, frame.ToUshorts());
            frame.Release();
        }

        [Fact]
        public void ColourTiffReadsBackInPlaneOrder()
        {
            var pixels = new byte[] { 10, 20, 30, 40, 50, 60 };
            // Two RGB pixels of three bytes. Reading back three planes in the same byte order
            // shows that the plane order survives the round trip.
            var path = Write(new TiffFileWriter(), TestFrames.Make(2, 1, ColourSpaceId.RGB, 3, 8, pixels), "tif");
            var frame = FrameLoader.Load(path);
            Assert.Equal(3, frame.Info.ColorPlanes);
            Assert.Equal(pixels, frame.ToBytes());
            frame.Release();
        }

        [Fact]
        public void JpegKeepsAnEvenGreyWithinCompressionLoss()
        {
            // An 8x8 uniform grey of 128. JPEG is lossy, so the centre pixel's green value is only
            // held to 125 to 131.
            var path = Write(new JpgFileWriter(), TestFrames.Make(8, 8, ColourSpaceId.Mono, 1, 8, new byte[64].Populate(128)), "jpg");
            using (var bitmap = new Bitmap(path))
            {
                Assert.Equal(new Size(8, 8), bitmap.Size);
                Assert.InRange(bitmap.GetPixel(4, 4).G, 125, 131);
            }
        }
    }

    public class HistogramWriterTests
    {
        /// <summary>
        /// The first frame's histogram goes to the named file: means, peak above 20% of the levels
        /// and one row per level.
        /// </summary>
        [Fact]
        public void TheFirstFrameHistogramIsWrittenAsCsv()
        {
            // The folder is made here before the writer and WriteHistogram use it.
            var folder = Path.Combine(Path.GetTempPath(), "rv-histogram-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var writer = new PngFileWriter();
            writer.Initialize(new ExactFileNameProvider(Path.Combine(folder, "frame.png")), ColourSpaceId.Mono, 2, 2, 1, 8, 1, "Test");
            // Levels 100, 100, 200 and 250 give a mean of 650 / 4 = 162.5. Counting peaks from 20%
            // of the levels upward, the highest count is 2, at level 100.
            writer.WriteFrame(FrameReference.Attach(TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 8, new byte[] { 100, 100, 200, 250 })));
            writer.WriteHistogram(Path.Combine(folder, "frame.csv"));
            writer.Finish();
            writer.Dispose();
            var lines = File.ReadAllLines(Path.Combine(folder, "frame.csv"));
            Assert.Equal(new[] { "Channel:,Lum", "Means:,162.5", "Note: Peaks measured from 20% upward", "Peaks:,2", "PeaksLevels:,100" }, lines.Take(5));
            // Five summary lines, then one row for each of the 256 levels of an 8-bit frame.
            Assert.Equal(5 + 256, lines.Length);
            Assert.Equal(new[] { "0, 0", "100, 2", "200, 1", "250, 1" }, new[] { 0, 100, 200, 250 }.Select(i => lines[5 + i]));
        }
    }

    internal static class ArrayFill
    {
        /// <summary>
        /// Returns the same array it filled, so it can be used inside an expression.
        /// </summary>
        public static byte[] Populate(this byte[] array, byte value)
        {
            for (var i = 0; i < array.Length; i++) array[i] = value;
            return array;
        }
    }
}
