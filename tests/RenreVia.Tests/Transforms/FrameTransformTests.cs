/*
 * Tests that push byte arrays through preview transforms via IFrameTransform.TransformFrame and
 * read the result back from the same unmanaged buffer. The Run helper sends every frame through
 * one transform instance, so transforms that keep state across frames (highlight, boost, stack,
 * stop motion) are checked over successive calls. Each test compares exact output bytes or counts.
 * The stop-motion test also writes into a unique temp folder that it deletes afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.FrameTransforms;
using Xunit;

namespace RenreVia.Tests.Transforms
{
    /// <summary>
    /// Feeds test-made frames through the preview transforms as a capture provider does: through
    /// IFrameTransform.TransformFrame(ICapturedFrame), the hook Camera.ApplySelectedTransform sets.
    /// </summary>
    public class FrameTransformTests
    {
        /// <summary>
        /// Only the last frame's bytes are returned. With no frames the result is null. Because the
        /// output is read back from the input buffer, the transforms tested here must write their
        /// result in place.
        /// </summary>
        private static byte[] Run(IFrameTransform transform, int width, int height, ColourSpaceId cs, int planes, params byte[][] frames)
        {
            byte[] output = null;
            foreach (var pixels in frames)
            {
                // The plane count is passed in both plane positions, and the colour space name
                // doubles as the format string.
                var info = new FrameInfo(width, height, cs, planes, 8, planes, 8, false, "test", cs.ToString());
                var mem = Marshal.AllocHGlobal(pixels.Length);
                try
                {
                    Marshal.Copy(pixels, 0, mem, pixels.Length);
                    var frame = new BufferFrame(info, mem, (uint)pixels.Length);
                    Assert.True(transform.TransformFrame(frame));
                    // The buffer is copied out before the frame is released and the memory freed.
                    output = new byte[pixels.Length];
                    Marshal.Copy(mem, output, 0, pixels.Length);
                    frame.Release();
                }
                finally
                {
                    Marshal.FreeHGlobal(mem);
                }
            }
            return output;
        }

        [Fact]
        public void HighlightOverExposedBlanksSaturatedPixelsOnAlternatePairsOfFrames()
        {
            var transform = new ExposureHighlightFrameTransform();
            var frame = new byte[] { 255, 100, 252, 10 };
            Assert.Equal(frame, Run(transform, 2, 2, ColourSpaceId.Mono, 1, frame));
            // The first frame passes unchanged. On the second, both 255 and 252 become 0 while 100
            // and 10 stay.
            Assert.Equal(new byte[] { 0, 100, 0, 10 }, Run(transform, 2, 2, ColourSpaceId.Mono, 1, frame));
        }

        [Fact]
        public void ImageBoostStretchesToThePreviousFramesPeak()
        {
            var transform = new BoostFrameTransform(2);
            var frame = new byte[] { 100, 200, 1, 50 };
            // The first frame is stretched against full scale, later ones against the peak 200.
            Assert.Equal(new byte[] { 161, 244, 2, 91 }, Run(transform, 2, 2, ColourSpaceId.Mono, 1, frame));
            // On the second frame the previous peak 200 reaches 255, and every value comes out
            // higher than in the first frame's output.
            Assert.Equal(new byte[] { 192, 255, 3, 112 }, Run(transform, 2, 2, ColourSpaceId.Mono, 1, frame));
        }

        [Fact]
        public void FrameStackShowsTheSaturatedSumOfTheLastBatch()
        {
            var transform = new FrameStackTransform(3);
            var frame = new byte[] { 50, 100, 0, 1 };
            var output = Run(transform, 2, 2, ColourSpaceId.Mono, 1, frame, frame, frame, frame);
            // After four frames the output is the sum of three: 50·3=150, 100·3=300 clipped to
            // 255, 0 stays 0, and 1·3=3.
            Assert.Equal(new byte[] { 150, 255, 0, 3 }, output);
        }

        [Fact]
        public void SpcRawDebayerFillsEachBlockWithItsBlueGreenAndRed()
        {
            var transform = new DebayerTransform();
            // Each pixel holds one sample in a different byte: 10 in pixel 0 byte 0, 20 in pixel 1
            // byte 1, 30 in pixel 3 byte 2.
            var frame = new byte[]
            {
                10, 0, 0, 0, /**/ 0, 20, 0, 0,
                0, 0, 0, 0, /**/ 0, 0, 30, 0,
            };
            var output = Run(transform, 2, 2, ColourSpaceId.RGB, 4, frame);
            // After the transform, every pixel carries all three samples in bytes 0, 1 and 2.
            for (int p = 0; p < 4; p++)
            {
                Assert.Equal(10, output[p * 4]);
                Assert.Equal(20, output[p * 4 + 1]);
                Assert.Equal(30, output[p * 4 + 2]);
            }
        }

        [Fact]
        public void RgbAlignShiftsTheRedChannel()
        {
            var transform = new ColourAlignFilter { RedXOffset = 1 };
            var frame = new byte[]
            {
                1, 2, 3, 0, /**/ 4, 5, 6, 0, /**/ 7, 8, 9, 0, /**/ 10, 11, 12, 0,
            };
            var output = Run(transform, 4, 1, ColourSpaceId.RGB, 4, frame);
            // Byte 2 of each pixel moves one pixel right (3→pixel 1, 6→pixel 2, 9→pixel 3). Pixel
            // 0 keeps its own 3, and the other bytes are untouched.
            Assert.Equal(new byte[] { 1, 2, 3, 0, /**/ 4, 5, 3, 0, /**/ 7, 8, 6, 0, /**/ 10, 11, 9, 0 }, output);
        }

        [Fact]
        public void HistogramCountsEachLevelOfTheFrame()
        {
            using (var histogram = new HistogramTransformControl())
            {
                var frame = new byte[] { 0, 0, 128, 255 };
                // The frame passes through unchanged while being counted.
                Assert.Equal(frame, Run(histogram, 2, 2, ColourSpaceId.Mono, 1, frame));
                var counts = histogram.Counts[0];
                Assert.Equal(2, counts[0]);
                Assert.Equal(1, counts[128]);
                Assert.Equal(1, counts[255]);
                // The counts over all levels add up to the 2×2 pixel count.
                Assert.Equal(4, System.Linq.Enumerable.Sum(counts));
            }
        }

        [Fact]
        public void StopMotionSavesTheTakenFrameAndLaysItOverTheNextOnes()
        {
            // A new GUID in the folder name keeps runs from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "StopMotionTest" + Guid.NewGuid().ToString("N"));
            using (var control = new StopMotionControl { Folder = folder })
            {
                try
                {
                    ((OnionSkinTransform)control.Transform).TakeNext = true;
                    var taken = new byte[] { 200, 100, 0, 50 };
                    Assert.Equal(taken, Run(control.Transform, 2, 2, ColourSpaceId.Mono, 1, taken));
                    // The taken frame is saved as the first numbered PNG and itself passes through
                    // unchanged.
                    Assert.True(File.Exists(Path.Combine(folder, "frame_0001.png")));
                    // The default onion skin is half strength.
                    Assert.Equal(new byte[] { 100, 100, 50, 25 }, Run(control.Transform, 2, 2, ColourSpaceId.Mono, 1, new byte[] { 0, 100, 100, 0 }));
                }
                finally
                {
                    // The folder is removed even if an assertion failed.
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
        }
    }
}
