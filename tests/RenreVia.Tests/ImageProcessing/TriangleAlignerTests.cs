/*
 * Builds a 15-star atlas and a frame that sees it at half scale, turned 30 degrees and shifted.
 * Aligner, given the frame's checked triangles, must return a matrix that takes each frame star
 * back to its atlas star within one pixel, and it must do so from checked matches using more than
 * two transforms.
 */
using System;
using System.Linq;
using AForge.Math;
using RenreVia.ImageProcessing;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class TriangleAlignerTests
    {
        [Fact]
        public void CheckedTriangleMatchesRecoverAScaledTurnedShiftedField()
        {
            var rnd = new Random(3);
            var atlas = Enumerable.Range(0, 15)
                .Select(i => new StarInfo((float)(rnd.NextDouble() * 1000), (float)(rnd.NextDouble() * 1000), 100 - i, i)).ToList();
            // The frame sees the atlas at half scale, turned by 30 degrees and shifted.
            const double a = 30 * Math.PI / 180;
            var frame = atlas.Select((s, i) => new StarInfo(
                (float)(0.5 * (Math.Cos(a) * s.Position.X - Math.Sin(a) * s.Position.Y) + 300),
                (float)(0.5 * (Math.Sin(a) * s.Position.X + Math.Cos(a) * s.Position.Y) + 50), (float)s.Brightness, i)).ToList();

            // Triangles flagged invalid or without a positive CheckRatio are dropped, so only
            // checked triangles reach the aligner.
            var triangles = new TriangleProvider<StarInfo>(frame).GetTriangles(200).Where(t => !t.IsInvalid && t.CheckRatio > 0).ToList();
            Assert.NotEmpty(triangles);
            var aligner = new Aligner(atlas, null, true) { TargetMinPerimeter = 400 };
            var m = aligner.GetAlignmentMatrix(triangles);

            Assert.True(m.HasValue);
            Assert.True(aligner.UsedCheckedMatches);
            Assert.True(aligner.TransformsUsed > 2);
            for (var i = 0; i < frame.Count; i++)
            {
                // The matrix undoes the frame's half scale as well as its turn and shift, so
                // distances between frame stars come out doubled.
                var p = m.Value * new Vector3(frame[i].Position.X, frame[i].Position.Y, 1);
                Assert.InRange(p.X, atlas[i].Position.X - 1, atlas[i].Position.X + 1);
                Assert.InRange(p.Y, atlas[i].Position.Y - 1, atlas[i].Position.Y + 1);
            }
        }
    }
}
