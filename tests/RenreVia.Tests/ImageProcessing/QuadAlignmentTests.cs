/*
 * Checks that the quad index recovers a known transform. A seeded random catalogue of 30 stars is
 * turned by 25 degrees and shifted to make a field. Quads built from the field's first 20 stars
 * are looked up in an index built from the catalogue, and each match gives a field-to-catalogue
 * transform. TransformStats averages these transforms, and the mean must map every field star back
 * onto its own catalogue star within one pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AForge.Math;
using RenreVia.ImageProcessing;
using RenreVia.ImageProcessing.QuadAlignment;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class QuadAlignmentTests
    {
        [Fact]
        public void QuadsOfARotatedShiftedFieldRecoverTheTransform()
        {
            // Seed 7 makes the same catalogue, and so the same quads and matches, on every run.
            var rnd = new Random(7);
            var catalogue = Enumerable.Range(0, 30)
                .Select(i => new StarInfo((float)(rnd.NextDouble() * 600 - 300), (float)(rnd.NextDouble() * 600 - 300), 100 - i, i)).ToList();
            const double angle = 25 * Math.PI / 180;
            float dx = 40, dy = -25;
            // The field is the catalogue turned by 25 degrees and shifted; field -> catalogue is the inverse.
            var field = catalogue.Select((s, i) => new StarInfo(
                (float)(Math.Cos(angle) * s.Position.X - Math.Sin(angle) * s.Position.Y + dx),
                (float)(Math.Sin(angle) * s.Position.X + Math.Cos(angle) * s.Position.Y + dy), (float)s.Brightness, i)).ToList();

            var builder = new QuadIndexBuilder(catalogue);
            builder.Index(new RectangleF(-400, -400, 800, 800), 100, 400, 50, 7);
            var index = builder.GetIndex();
            Assert.True(index.QuadCount > 0);

            var transforms = new List<Matrix3x3>();
            foreach (var q in new ExhaustiveQuadBuilder(field.Take(20)).Execute().OrderBy(x => x.MaxDist))
            {
                var match = index.Lookup(q.Keys, 0.01f);
                // A quad with no match in the index gives null, and GetTransformTo may also give
                // no value, so only quads that yield a transform are collected.
                var t = match == null ? null : q.GetTransformTo(match);
                if (t.HasValue)
                    transforms.Add(t.Value);
            }
            Assert.True(transforms.Count >= 5, $"{transforms.Count} matched quads");

            var mean = new TransformStats(transforms.OrderBy(x => x.V02).ToList()).GetMeanTransform(false);
            Assert.True(mean.HasValue);
            // The mean maps field to catalogue, which undoes the 25 degree turn, so its rotation
            // comes out near minus 25 degrees.
            Assert.InRange(mean.Value.GetRotationDegrees(), -25.5, -24.5);
            for (int i = 0; i < field.Count; i++)
            {
                var p = mean.Value * new Vector3(field[i].Position.X, field[i].Position.Y, 1);
                Assert.InRange(p.X, catalogue[i].Position.X - 1, catalogue[i].Position.X + 1);
                Assert.InRange(p.Y, catalogue[i].Position.Y - 1, catalogue[i].Position.Y + 1);
            }
        }
    }
}
