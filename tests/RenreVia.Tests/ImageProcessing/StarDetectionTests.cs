/*
 * Draws three stars of different peak brightness at sub-pixel positions into a 200 by 180 bitmap.
 * It then checks that OpenCVStarDetector finds exactly those three, listed brightest first, each
 * within half a pixel of where it was drawn.
 */
using System.Linq;
using RenreVia.ImageProcessing;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class StarDetectionTests
    {
        [Fact]
        public void OpenCVStarDetectorFindsStarsAtTheirPositionsBrightestFirst()
        {
            var stars = new[] { (X: 40.3, Y: 50.6, Peak: 120.0), (X: 150.0, Y: 30.2, Peak: 220.0), (X: 90.7, Y: 140.4, Peak: 170.0) };
            using (var bm = StarField.Draw(200, 180, stars))
            {
                var detector = new OpenCVStarDetector(3, 400, 10) { Threshold = 30, Gamma = 1, DigitalGain = 1 };
                var found = detector.Detect(bm).ToList();

                Assert.Equal(3, found.Count);
                // Sorting by peak gives the order the detector must report: 220, then 170, then
                // 120.
                var expected = stars.OrderByDescending(s => s.Peak).ToList();
                for (int i = 0; i < 3; i++)
                {
                    Assert.InRange(found[i].Position.X, expected[i].X - 0.5, expected[i].X + 0.5);
                    Assert.InRange(found[i].Position.Y, expected[i].Y - 0.5, expected[i].Y + 0.5);
                }
            }
        }
    }
}
