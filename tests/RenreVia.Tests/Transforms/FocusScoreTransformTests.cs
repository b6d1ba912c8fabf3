/*
 * Tests that feed hand-built 8-bit mono frames to focus transforms and check the score each one
 * reports through OnFocusScore. Score is the shared helper used by both tests. It subscribes to
 * the event, copies the pixels into unmanaged memory, and wraps them in a BufferFrame. It then
 * calls TransformFrame and requires that a score was raised before it returns. The contrast test
 * compares hard-edged stripes with smooth ramps. The Bahtinov test checks that the score follows
 * how far the middle line is shifted.
 */
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.FrameTransforms.Focus;
using Xunit;

namespace RenreVia.Tests.Transforms
{
    /// <summary>
    /// A focus score transform measures each frame it is handed as the preview transform and
    /// reports the score through OnFocusScore.
    /// </summary>
    public class FocusScoreTransformTests
    {
        private static double Score(FocusScoreTransformBase transform, byte[] pixels, int width, int height)
        {
            double? score = null;
            // Each call adds a handler that is never removed. On a reused transform, earlier
            // handlers fire again but write only to their own earlier local. The score counts only
            // if the event fires before the HasValue check below.
            transform.OnFocusScore += (s, e) => score = e.Value;
            var mem = Marshal.AllocHGlobal(pixels.Length);
            try
            {
                Marshal.Copy(pixels, 0, mem, pixels.Length);
                // The buffer is described as one plane at 8 bits, matching the one byte per pixel
                // copied in.
                var frame = new BufferFrame(new FrameInfo(width, height, ColourSpaceId.Mono, 1, 8, 1, 8, false, "test", "Mono"), mem, (uint)pixels.Length);
                Assert.True(((IFrameTransform)transform).TransformFrame(frame));
                // The frame is released before its memory is freed, and the finally block frees
                // the memory even when the assertion throws.
                frame.Release();
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
            Assert.True(score.HasValue);
            return score.Value;
        }

        [Fact]
        public void ContrastScoresASharpFrameAboveABlurredOne()
        {
            const int size = 16;
            var sharp = new byte[size * size];
            var blurred = new byte[size * size];
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    // Stripes four pixels wide, with hard edges or with ramps between them.
                    sharp[y * size + x] = (byte)((x / 4) % 2 == 0 ? 60 : 200);
                    // The ramp has the same 60..200 range and eight-pixel period as the stripes,
                    // so only edge sharpness differs. For example, x=2 gives 130+70·1=200 and x=6
                    // gives 130−70=60.
                    blurred[y * size + x] = (byte)(130 + 70 * System.Math.Sin(x * System.Math.PI / 4));
                }
            // One transform instance scores both frames, with ApplyNoiseReduction off.
            var transform = new ContrastFocusScoreTransform(null) { ApplyNoiseReduction = false };
            Assert.True(Score(transform, sharp, size, size) > Score(transform, blurred, size, size));
        }

        /// <summary>
        /// A Bahtinov pattern: two lines at +-20 degrees crossing at the centre, and the middle line
        /// (horizontal) shifted down by shift pixels.
        /// </summary>
        private static byte[] BahtinovPattern(int size, int shift)
        {
            var pixels = new byte[size * size];
            var c = size / 2;
            // tan 20° is about 0.364, so for size 120 the crossing is at (60,60) and column 0 sets
            // rows 38 and 82.
            var slope = System.Math.Tan(20 * System.Math.PI / 180);
            for (var x = 0; x < size; x++)
            {
                var d = (x - c) * slope;
                // Each column sets one pixel on each slanted line and one on the horizontal line
                // at row c+shift. Rows outside the frame are skipped.
                foreach (var y in new[] { (int)System.Math.Round(c + d), (int)System.Math.Round(c - d), c + shift })
                    if (y >= 0 && y < size)
                        pixels[y * size + x] = 255;
            }
            return pixels;
        }

        [Fact]
        public void BahtinovMeasuresHowFarTheMiddleSpikeMissesTheCrossing()
        {
            const int size = 120;
            var transform = new BahtinovFocusTransform(null) { LineWidth = 1 };
            // A centred middle line must score within 1.5 of zero. A shift of 8 must score 8
            // within ±1.5. Abs ignores the sign.
            Assert.True(System.Math.Abs(Score(transform, BahtinovPattern(size, 0), size, size)) < 1.5);
            Assert.InRange(System.Math.Abs(Score(transform, BahtinovPattern(size, 8), size, size)), 6.5, 9.5);
        }
    }
}
