/*
 * Checks a frame's pixel operations on tiny frames built by TestFrames.Make: cloning into a
 * separate buffer, cutting a region of interest and the Bayer phase that results, bit-depth and
 * colour-plane conversion, a vertical flip and the immutability guard, and dark plus sky-level
 * processing. Each test builds its own frame. Every frame derived from another (clone, cut or
 * converted) is released at the end of its test.
 */
using System;
using System.Drawing;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class BufferFrameTests
    {
        /// <summary>
        /// Two rows of three 8-bit samples, row-major: 1 2 3 above 4 5 6.
        /// </summary>
        private static readonly byte[] Pixels3x2 = { 1, 2, 3, 4, 5, 6 };

        [Fact]
        public void CloneCopiesPixelsIntoItsOwnBuffer()
        {
            var frame = TestFrames.Make(3, 2, ColourSpaceId.Mono, 1, 8, Pixels3x2);
            var clone = frame.Clone();
            // The source is zeroed after cloning, so a clone that still holds 1 to 6 shows it does
            // not share the source's buffer.
            frame.CopyFrom(new byte[6]);
            Assert.Equal(Pixels3x2, clone.ToBytes());
            clone.Release();
        }

        [Fact]
        public void CutROIAtAnOddColumnShiftsTheBayerPattern()
        {
            var frame = TestFrames.Make(3, 2, ColourSpaceId.Bayer_RGGB, 1, 8, Pixels3x2);
            // Columns 1 and 2 of both rows give {2, 3} and {5, 6}. Starting one column in turns an
            // R-G-first row into a G-R-first one, so RGGB becomes GRBG.
            var cut = frame.CutROI(new Rectangle(1, 0, 2, 2));
            Assert.Equal(ColourSpaceId.Bayer_GRBG, cut.Info.ColourSpaceId);
            Assert.Equal(new byte[] { 2, 3, 5, 6 }, cut.ToBytes());
            cut.Release();
        }

        [Fact]
        public void CutROIOutsideTheFrameIsRefused()
        {
            var frame = TestFrames.Make(3, 2, ColourSpaceId.Mono, 1, 8, Pixels3x2);
            // x 2 plus width 2 reaches column 4, past the 3-column frame, so the cut must throw
            // rather than be clipped.
            Assert.Throws<ArgumentOutOfRangeException>(() => frame.CutROI(new Rectangle(2, 0, 2, 2)));
        }

        [Fact]
        public void ChangeBitDepthShiftsEachSample()
        {
            // Going from 12 bits to 8 bits drops the low 4 bits: 4095 >> 4 = 255 and 160 >> 4 =
            // 10.
            var frame = TestFrames.Make(2, 1, ColourSpaceId.Mono, 1, 12, new ushort[] { 4095, 160 });
            var eight = frame.ChangeBitDepth(8);
            Assert.Equal(8, eight.Info.BitDepth);
            Assert.Equal(new byte[] { 255, 10 }, eight.ToBytes());
            eight.Release();
        }

        [Fact]
        public void ColourPlanesAreSpreadFromMonoAndReducedToLuminance()
        {
            var mono = TestFrames.Make(1, 1, ColourSpaceId.Mono, 1, 8, new byte[] { 100 });
            // Spreading mono to four planes repeats the sample in the first three planes and gives
            // the fourth plane 255.
            var rgb = mono.ChangeColorPlaneCount(4);
            Assert.Equal(new byte[] { 100, 100, 100, 255 }, rgb.ToBytes());
            // B, G, R = 0, 0, 255: luminance is 0.299 x 255.
            var red = TestFrames.Make(1, 1, ColourSpaceId.RGB, 3, 8, new byte[] { 0, 0, 255 });
            var lum = red.ChangeColorPlaneCount(1);
            // 0.299 x 255 = 76.245, which is expected as 76.
            Assert.Equal(new byte[] { 76 }, lum.ToBytes());
            rgb.Release();
            lum.Release();
        }

        [Fact]
        public void FlipVerticalSwapsRowsAndAnImmutableFrameRefuses()
        {
            var frame = TestFrames.Make(3, 2, ColourSpaceId.Mono, 1, 8, Pixels3x2);
            // FlipVertical changes the frame in place. After MarkImmutable, the same call must
            // throw.
            frame.FlipVertical();
            Assert.Equal(new byte[] { 4, 5, 6, 1, 2, 3 }, frame.ToBytes());
            frame.MarkImmutable();
            Assert.Throws<InvalidOperationException>(() => frame.FlipVertical());
        }

        /// <summary>
        /// Behind the licence gate: the dark comes off, then the sky level (the 1% point), once.
        /// </summary>
        [Fact]
        public void ApplyProcessingSubtractsTheDarkThenTheSkyLevelOnce()
        {
            var pixels = new byte[100];
            for (var i = 0; i < 100; i++) pixels[i] = 60;
            // There is one bright sample in a flat field of 60, so the 1% point falls on the flat
            // level.
            pixels[55] = 200;
            var frame = TestFrames.Make(10, 10, ColourSpaceId.Mono, 1, 8, pixels);
            var dark = TestFrames.Make(10, 10, ColourSpaceId.Mono, 1, 8, Enumerable.Repeat((byte)10, 100).ToArray());
            frame.AttachDark(dark);
            frame.SetBackgroundSubtraction(BackgroundSubtractionMode.SimpleOffset);
            frame.ApplyProcessing();
            // The second call must change nothing. Applying it again would take off 10 and 50 a
            // second time and leave 80 at sample 55.
            frame.ApplyProcessing();
            var result = frame.ToBytes();
            // 200 - 10 (dark) - 50 (sky level: the flat 60 less the dark 10) = 140. The flat
            // samples end at 60 - 10 - 50 = 0.
            Assert.Equal(140, result[55]);
            Assert.Equal(0, result[0]);
            Assert.True(frame.Flags.HasFlag(FrameFlags.DarkSubtracted));
        }
    }
}
