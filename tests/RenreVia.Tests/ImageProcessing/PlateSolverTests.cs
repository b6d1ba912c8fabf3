/*
 * Solves synthetic south-polar star fields drawn by StarField using the native star detector.
 * PlateSolver must recover the scale, the rotation and the pole's pixel. QuadSolver must still
 * report failure on an unrelated field after a successful solve.
 */
using System.Drawing;
using AForge.Math;
using RenreVia.ImageProcessing;
using RenreVia.ImageProcessing.QuadAlignment;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class PlateSolverTests
    {
        [Fact]
        public void SouthPoleFieldIsSolvedAgainstTheShippedCatalogue()
        {
            // 0.00625 degrees (1.25 map units) per pixel, the camera turned by 35 degrees, the pole at pixel (300, 450).
            var pole = new PointF(300, 450);
            var solver = new PlateSolver(new OpenCVStarDetector(3, 400, 50) { Threshold = 30, Gamma = 1, DigitalGain = 1 }, true);
            using (var bm = StarField.Sky(true, 800, 800, 1.25, 35, pole))
                Assert.True(solver.Solve(bm), solver.Status);

            // The result maps frame pixels to the map, so it undoes the turn and the scale.
            Assert.InRange(solver.Result.GetScale(), 1.24, 1.26);
            Assert.InRange(solver.Result.GetRotationDegrees(), -35.2, -34.8);
            // (0, 0, 1) is the map origin in homogeneous form, which the test treats as the pole.
            // The inverse transform should therefore land on the pixel where the pole was drawn.
            var polePixel = solver.Result.Inverse() * new Vector3(0, 0, 1);
            Assert.InRange(polePixel.X, pole.X - 1, pole.X + 1);
            Assert.InRange(polePixel.Y, pole.Y - 1, pole.Y + 1);
        }

        [Fact]
        public void QuadSolverReportsFailureForAFrameAfterASolvedOne()
        {
            var solver = new QuadSolver(new OpenCVStarDetector(3, 400, 50) { Threshold = 30, Gamma = 1, DigitalGain = 1 }, true);
            using (var sky = StarField.Sky(true, 800, 800, 1.25, 35, new PointF(300, 450)))
                Assert.True(solver.Solve(sky));
            // Six stars placed with no relation to the catalogue, so no match exists and a result
            // kept from the earlier solve must not count.
            var stray = new[] { (100.0, 120.0, 200.0), (690.0, 140.0, 200.0), (410.0, 380.0, 200.0), (160.0, 660.0, 200.0), (640.0, 700.0, 200.0), (430.0, 90.0, 200.0) };
            using (var other = StarField.Draw(800, 800, stray))
                Assert.False(solver.Solve(other));
        }
    }
}
