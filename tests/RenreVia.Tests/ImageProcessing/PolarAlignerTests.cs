using System;
using System.Drawing;
using RenreVia.ImageProcessing;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class PolarAlignerTests
    {
        private static Bitmap Frame(double turnDegrees, PointF pole) => StarField.Sky(false, 800, 800, 4, turnDegrees, pole);

        [Fact]
        public void FirstFrameIsSolvedAgainstTheShippedPolarStars()
        {
            Assert.True(PlateSolverBase.LoadStars(false).Count >= 100);
            Assert.True(PlateSolverBase.LoadStars(true).Count >= 100);

            var aligner = new PolarAligner(new OpenCVStarDetector(3, 400, 50) { Threshold = 30, Gamma = 1, DigitalGain = 1 }, false, new DateTime(2026, 7, 1));
            using (var bm = Frame(30, new PointF(380, 420)))
                Assert.True(aligner.SolveFirstFrame(bm));
            Assert.Equal(AlignState.FirstSolved, aligner.State);

            var summary = aligner.GetFirstTransformSummary();
            Assert.True(summary.Solved);
            Assert.InRange(summary.DegreesPerPixel, 0.0195, 0.0205);
            // The frame centre lies sqrt(20^2 + 20^2) pixels = 0.566 degrees from the J2000 pole.
            Assert.InRange(summary.Dec, 89.40, 89.47);

            // The mount turns the camera 45 degrees about its RA axis, which sits at pixel (420, 380).
            var axis = new PointF(420, 380);
            var t = 45 * Math.PI / 180;
            var pole2 = new PointF((float)(axis.X + Math.Cos(t) * (380 - axis.X) - Math.Sin(t) * (420 - axis.Y)),
                (float)(axis.Y + Math.Sin(t) * (380 - axis.X) + Math.Cos(t) * (420 - axis.Y)));
            using (var bm = Frame(75, pole2))
                Assert.True(aligner.SolveSecondFrame(bm));
            Assert.Equal(AlignState.Calculated, aligner.State);
            Assert.InRange(Math.Abs(aligner.RotationDegrees), 44, 46);
            Assert.InRange(aligner.CenterOfRotation.X, axis.X - 1.5, axis.X + 1.5);
            Assert.InRange(aligner.CenterOfRotation.Y, axis.Y - 1.5, axis.Y + 1.5);
            // The axis is 56.6 pixels (1.13 degrees) from the J2000 pole; the pole of date is 0.15 degrees from that.
            Assert.InRange(aligner.PolarError, 0.95, 1.31);

            // The alt/az move asked for spans the polar error (the pole stands 52 degrees up).
            var when = new DateTime(2026, 7, 1, 22, 0, 0, DateTimeKind.Utc);
            var move = aligner.CalcAltAzOffset(0, 52, when);
            Assert.InRange(Math.Sqrt(move.X * move.X + move.Y * move.Y), aligner.PolarError - 0.05, aligner.PolarError + 0.05);

            // Moving the mount by the required offset (to the nearest pixel) brings the pole of date onto the axis.
            var offset = aligner.RequiredOffestPixels;
            using (var bm = Frame(75, new PointF(pole2.X + (float)Math.Round(offset.X), pole2.Y + (float)Math.Round(offset.Y))))
                Assert.True(aligner.SolveAdjustmentFrame(bm));
            Assert.Equal(AlignState.Adjusting, aligner.State);
            Assert.True(aligner.RequiredOffestPixels.Length < 1.5);
            Assert.True(aligner.PolarError < 0.03);
            move = aligner.CalcAltAzOffset(0, 52, when);
            Assert.True(Math.Abs(move.X) < 0.05 && Math.Abs(move.Y) < 0.05);
        }
    }
}
