using System;
using System.Collections.Generic;
using System.Linq;
using AForge.Math;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// Matches frame triangles to triangles of target (atlas) stars by their angles, and takes the
    /// transform (frame to target) on which most matched pairs agree. With checked matches, a pair
    /// also needs the same check-point ratio.
    /// </summary>
    public class Aligner
    {
        private const float AngleTolerance = 0.5f;
        private const float RatioTolerance = 0.02f;
        private const float PositionTolerance = 3f;

        private readonly List<StarInfo> _targetStars;
        private readonly IStarDetector _starDetector;
        private readonly bool _useCheckedMatches;

        public Aligner(List<StarInfo> targetStars, IStarDetector starDetector, bool useCheckedMatches)
        {
            _targetStars = targetStars;
            _starDetector = starDetector;
            _useCheckedMatches = useCheckedMatches;
        }

        public int StarCountForAlignment { get; set; } = 15;

        public float TargetMinPerimeter { get; set; }

        /// <summary>
        /// Whether the result came from matches confirmed by their check points.
        /// </summary>
        public bool UsedCheckedMatches { get; private set; }

        /// <summary>
        /// How many matched pairs agreed with the result.
        /// </summary>
        public int TransformsUsed { get; private set; }

        public Matrix3x3? GetAlignmentMatrix(List<Triangle<StarInfo>> frameTriangles)
        {
            var targets = new TriangleProvider<StarInfo>(_targetStars.Take(StarCountForAlignment)).GetTriangles(TargetMinPerimeter)
                .Where(t => !t.IsInvalid).ToList();
            if (targets.Count == 0)
                throw new InvalidOperationException("No target triangles to align to");

            var transforms = new List<Matrix3x3>();
            var checkedMatches = false;
            foreach (var frame in frameTriangles.Where(t => !t.IsInvalid))
            {
                foreach (var target in targets)
                {
                    if (Math.Abs(frame.SmallestAngle - target.SmallestAngle) > AngleTolerance ||
                        Math.Abs(frame.LargestAngle - target.LargestAngle) > AngleTolerance)
                        continue;
                    var isChecked = frame.CheckRatio > 0 && target.CheckRatio > 0 &&
                                    Math.Abs(frame.CheckRatio - target.CheckRatio) <= RatioTolerance * target.CheckRatio;
                    if (_useCheckedMatches && !isChecked)
                        continue;
                    checkedMatches |= isChecked;
                    transforms.Add(frame.CalculateTransformTo(target));
                }
            }
            if (transforms.Count == 0)
                return null;

            // The transform that most others agree with (they map a few frame points to within a
            // few pixels of the same place), averaged with those that agree.
            var points = frameTriangles.Take(1).SelectMany(t => new[] {t.A.Position, t.B.Position, t.C.Position}).ToList();
            List<Matrix3x3> best = null;
            foreach (var m in transforms)
            {
                var agreeing = transforms.Where(o => Agrees(m, o, points)).ToList();
                if (best == null || agreeing.Count > best.Count)
                    best = agreeing;
            }

            UsedCheckedMatches = checkedMatches;
            TransformsUsed = best.Count;
            var sum = new Matrix3x3();
            foreach (var m in best)
                sum = sum + m;
            return sum * (1.0f / best.Count);
        }

        private static bool Agrees(Matrix3x3 a, Matrix3x3 b, List<Vector2> points)
        {
            foreach (var p in points)
            {
                var v = new Vector3(p.X, p.Y, 1);
                var d = a * v - b * v;
                if (Math.Sqrt(d.X * d.X + d.Y * d.Y) > PositionTolerance)
                    return false;
            }
            return true;
        }
    }
}
