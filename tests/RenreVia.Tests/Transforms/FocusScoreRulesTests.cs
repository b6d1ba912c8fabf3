using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.FrameTransforms.Focus;
using Xunit;

namespace RenreVia.Tests.Transforms
{
    /// <summary>
    /// The brightness-range, FWHM, multi-star FWHM and Fourier focus scores each rank a sharp frame
    /// above a blurred one by their own best-score rule, and FocusScoreModel keeps the best.
    /// </summary>
    public class FocusScoreRulesTests
    {
        private const int Size = 128;

        /// <summary>Four Gaussian stars of peak 200 at the quarter points.</summary>
        private static byte[] Stars(double sigma)
        {
            var pixels = new byte[Size * Size];
            for (var y = 0; y < Size; y++)
                for (var x = 0; x < Size; x++)
                {
                    double v = 0;
                    foreach (var c in new[] { new Point(32, 32), new Point(96, 32), new Point(32, 96), new Point(96, 96) })
                        v += 200 * Math.Exp(-((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y)) / (2 * sigma * sigma));
                    pixels[y * Size + x] = (byte)Math.Min(255, v);
                }
            return pixels;
        }

        /// <summary>A surface of 8-pixel blocks of mixed grey levels, box-blurred over 2r+1 pixels.</summary>
        private static byte[] Surface(int r)
        {
            var pixels = new byte[Size * Size];
            for (var y = 0; y < Size; y++)
                for (var x = 0; x < Size; x++)
                {
                    double sum = 0;
                    for (var dy = -r; dy <= r; dy++)
                        for (var dx = -r; dx <= r; dx++)
                        {
                            var bx = Math.Min(Size - 1, Math.Max(0, x + dx)) / 8;
                            var by = Math.Min(Size - 1, Math.Max(0, y + dy)) / 8;
                            sum += 40 + (((uint)(bx * 73 + by * 151) * 2654435761u) >> 16) % 181;
                        }
                    pixels[y * Size + x] = (byte)(sum / ((2 * r + 1) * (2 * r + 1)));
                }
            return pixels;
        }

        private static double Score(FocusScoreTransformBase transform, byte[] pixels)
        {
            double? score = null;
            string message = null;
            EventHandler<FocusScoreEventArgs> handler = (s, e) => { score = e.Message == null ? e.Value : (double?)null; message = e.Message; };
            transform.OnFocusScore += handler;
            var mem = Marshal.AllocHGlobal(pixels.Length);
            try
            {
                Marshal.Copy(pixels, 0, mem, pixels.Length);
                var frame = new BufferFrame(new FrameInfo(Size, Size, ColourSpaceId.Mono, 1, 8, 1, 8, false, "test", "Mono"), mem, (uint)pixels.Length);
                Assert.True(((IFrameTransform)transform).TransformFrame(frame));
                frame.Release();
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
                transform.OnFocusScore -= handler;
            }
            Assert.True(score.HasValue, transform.TransformName + ": " + message);
            return score.Value;
        }

        [Fact]
        public void SharpFramesScoreBestAndTheModelKeepsTheBestScore()
        {
            var fwhm = new FWHMFocusScoreTransform(null);
            // One star inside the selection, as the FWHM help text asks.
            fwhm.SetROIRect(new Rectangle(0, 0, 64, 64));
            var cases = new List<Tuple<FocusScoreTransformBase, byte[], byte[]>>
            {
                Tuple.Create<FocusScoreTransformBase, byte[], byte[]>(new HistogramRangeFocusScoreTransform(null), Surface(0), Surface(4)),
                Tuple.Create<FocusScoreTransformBase, byte[], byte[]>(new FourierFocusScoreTransform(null), Surface(0), Surface(4)),
                Tuple.Create<FocusScoreTransformBase, byte[], byte[]>(fwhm, Stars(1.5), Stars(3.5)),
                Tuple.Create<FocusScoreTransformBase, byte[], byte[]>(new MultiStarFWHMFocusScoreTransform(null), Stars(1.5), Stars(3.5)),
            };
            foreach (var c in cases)
            {
                var sharp = Score(c.Item1, c.Item2);
                var blurred = Score(c.Item1, c.Item3);
                Assert.True(sharp != blurred, c.Item1.TransformName);
                Assert.True(sharp == c.Item1.ScoreDefinition.SelectBestFrom(new List<double> { blurred, sharp }),
                    $"{c.Item1.TransformName}: sharp {sharp}, blurred {blurred}");
            }
            // The Fourier score follows sharpness, not brightness.
            var fourier = new FourierFocusScoreTransform(null);
            Assert.True(Score(fourier, Surface(0)) > Score(fourier, Surface(4).Select(p => (byte)(p + 30)).ToArray()));

            // FWHM: smaller is better. Averaging over one frame, each score goes into the history.
            var model = new FocusScoreModel(fwhm);
            model.SetAverageOption(1);
            var best = Score(fwhm, Stars(1.5));
            var worse = Score(fwhm, Stars(3.5));
            Assert.Equal(worse, model.CurrentScore);
            Assert.Equal(best, model.BestScore);
            Assert.Equal(worse - best, model.Delta);
            Assert.Equal(new List<double> { best, worse }, model.History.GetScoreHistory());

            // Averaging over two frames with UseBestValues keeps the batch's best, not its mean.
            model.SetAverageOption(2);
            model.UseBestValues = true;
            Score(fwhm, Stars(3.5));
            Score(fwhm, Stars(1.5));
            Assert.Equal(best, model.CurrentScore);
            Assert.Equal(3, model.History.GetScoreHistory().Count);
        }

        /// <summary>
        /// Three scores at one focuser position give their sample spread; once the score history is
        /// trimmed, a window of the newest ten entries holds ten positions.
        /// </summary>
        [Fact]
        public void FocusHistoryGivesTheSampleSpreadAndTheRecentWindow()
        {
            var history = new FocusHistory();
            foreach (var s in new[] { 1.0, 2.0, 3.0 })
                history.AddData(s, new List<double> { 0.5 }, new List<double?> { 100 });
            Assert.Equal(1.0, history.GetAverageSegments(int.MaxValue).Single().StandardDeviation, 9);
            for (var i = 0; i < 600; i++)
                history.AddData(1, new List<double> { 0.5 }, new List<double?> { i });
            Assert.Equal(10, history.GetPositionHistory(10).Count());
        }
    }
}
