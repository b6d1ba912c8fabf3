using System.Drawing;
using AForge.Math;
using RenreVia.ImageProcessing;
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
            var polePixel = solver.Result.Inverse() * new Vector3(0, 0, 1);
            Assert.InRange(polePixel.X, pole.X - 1, pole.X + 1);
            Assert.InRange(polePixel.Y, pole.Y - 1, pole.Y + 1);
        }
    }
}
