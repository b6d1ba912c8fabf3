/*
 * Builds 81x64 8-bit mono frames holding three Gaussian stars on a background of 10. It runs the
 * native star finder, centroiding, the two focus scores and two-frame alignment over them, and
 * parses their text results as comma-separated rows.
 */
using System;
using System.Globalization;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Tests.Base;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    /// <summary>
    /// RenreVia.Base's OpenCVFrameExtensions through the native RenreVia.StarDetector library, on
    /// 8-bit mono frames 81 pixels wide (rows not padded).
    /// </summary>
    public class OpenCVFrameExtensionsTests
    {
        private const int W = 81, H = 64;
        /// <summary>
        /// Peaks are listed brightest first. The detection checks pair the found rows with these
        /// entries by index, so they depend on the detector returning stars in this order.
        /// </summary>
        private static readonly (double X, double Y, double Peak)[] Stars = { (20.3, 15.6, 200), (58.0, 40.2, 150), (30.7, 48.4, 100) };

        private static ICapturedFrame Frame(double dx = 0, double dy = 0)
        {
            var pixels = new byte[W * H];
            for (var y = 0; y < H; y++)
                for (var x = 0; x < W; x++)
                    pixels[y * W + x] = (byte)Math.Min(255, 10 + Stars.Sum(s =>
                        s.Peak * Math.Exp(-(Math.Pow(x - s.X - dx, 2) + Math.Pow(y - s.Y - dy, 2)) / (2 * 1.5 * 1.5))));
            return TestFrames.Make(W, H, ColourSpaceId.Mono, 1, 8, pixels);
        }

        private static double[][] Rows(string text) => text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();

        [Fact]
        public void FindsStarsScoresFocusAndTracksAShift()
        {
            var frame = Frame();
            var found = Rows(frame.DetectStars(3, 400, 0, 1, 30, 1));
            Assert.Equal(3, found.Length);
            for (var i = 0; i < 3; i++)
            {
                Assert.InRange(found[i][0], Stars[i].X - 0.3, Stars[i].X + 0.3);
                Assert.InRange(found[i][1], Stars[i].Y - 0.3, Stars[i].Y + 0.3);
            }

            var centroids = frame.Centroid(60, 60, 60);
            Assert.Equal(3, centroids.Length);
            foreach (var s in Stars)
                Assert.Contains(centroids, p => Math.Abs(p.X - s.X) < 0.3 && Math.Abs(p.Y - s.Y) < 0.3);

            var blurred = Frame();
            // A second frame is blurred so that the sharp one stays unchanged for the comparison.
            blurred.GaussianBlur(2);
            Assert.True(frame.ContrastFocusScore() > blurred.ContrastFocusScore());
            Assert.True(frame.VarianceFocusScore() > blurred.VarianceFocusScore());

            var hwm = 0;
            // The second frame is shifted by (3, 2). Each track row's third and fourth values,
            // less its first and second, should therefore be about 3 and 2. hwm must end equal to
            // the number of rows.
            var tracks = Rows(frame.AlignTwoFrames(Frame(3, 2), 0, null, null, ref hwm));
            Assert.NotEmpty(tracks);
            Assert.Equal(tracks.Length, hwm);
            Assert.All(tracks, t =>
            {
                Assert.InRange(t[2] - t[0], 2.7, 3.3);
                Assert.InRange(t[3] - t[1], 1.7, 2.3);
            });
        }
    }
}
