/*
 * Solves a frame's placement by matching quads from its stars against a catalogue quad index to
 * find a 3x3 transform. Solve detects stars, builds all field quads and looks each one up in the
 * index for the chosen hemisphere. Matched pairs give candidate transforms, which CheckResults
 * accepts when enough of them agree. They agree either through TransformStats' mean or through a
 * run of near-identical transforms. The indexes are static and lazy, so each hemisphere's index is
 * built once, on first use, and shared by every instance.
 */
using AForge.Math;
using AForge.Math.Geometry;
using RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class QuadSolver : PlateSolverBase, IPlateSolver
    {
        private readonly IStarDetector _starDetector;
        private readonly bool _southernHemisphere;
        private Matrix3x3? _result;
        /// <summary>
        /// Lazy with a factory uses its default thread-safe mode, so BuildIndex runs once per
        /// hemisphere even if several threads ask at once.
        /// </summary>
        private static readonly Lazy<QuadIndex> _southernIndex, _northernIndex;

        static QuadSolver()
        {
            _southernIndex = new Lazy<QuadIndex>(() => BuildIndex(true));
            _northernIndex = new Lazy<QuadIndex>(() => BuildIndex(false));
        }

        public static QuadIndex BuildIndex(bool southernHemisphere)
        {
            var sw = Stopwatch.StartNew();
            var stars = LoadStars(southernHemisphere);
            var qib = new QuadIndexBuilder(stars);
            // Big search for narrow fields
            qib.Index(new RectangleF(-400, -400, 800, 800), 50, 95, 10, 7);
            // Smaller search for wider fields
            qib.Index(new RectangleF(-1000, -1000, 2000, 2000), 100, 500, 30, 7);
            // Grid sizes 500 to 2000 in steps of 100, sixteen sizes in all.
            qib.Index(new RectangleF(-1000, -1000, 2000, 2000), 500, 2000, 100, 7);
            var ret = qib.GetIndex();
            Tracer.Trace(LogLevel.Debug, $"Index built in {sw.ElapsedMilliseconds}ms, contains {ret.QuadCount} quads");
            return ret;
        }

        private QuadIndex GetIndex()
        {
            if (_southernHemisphere)
            {
                return _southernIndex.Value;
            }
            return _northernIndex.Value;
        }

        public float XStretch { get; set; } = 1;

        public QuadSolver(IStarDetector starDetector, bool southernHemisphere)
        {
            _starDetector = starDetector;
            _southernHemisphere = southernHemisphere;
        }

        /// <summary>
        /// At least two matched pairs are needed. The threshold is strict: a non-final check needs
        /// more than four agreeing transforms, a final check more than three.
        /// </summary>
        private static Matrix3x3? CheckResults(List<Tuple<Quad, Quad>> matches, bool final)
        {
            if (matches.Count < 2)
            {
                return null;
            }

            var cnt = final ? 3 : 4;
            // Pairs for which GetTransformTo gives null are dropped. Sorting by V02 places
            // transforms with close offsets next to each other for the run scan below.
            var all = matches.Select(x => x.Item1.GetTransformTo(x.Item2)).Where(x => x != null).Select(x => x.Value).OrderBy(x => x.V02).ToList();
            Trace.WriteLine($"Got {all.Count} matches to check");
            var stats = new TransformStats(all);
            var ret = stats.GetMeanTransform(false);
            if (ret != null && stats.TransformsUsed > cnt)
            {
                Trace.WriteLine($"Used {stats.TransformsUsed} transforms to calculate mean");
                return ret.Value;
            }
            // Counts a run of neighbours that each match the next within 1 unit of offset, 1
            // degree of rotation and 1% of scale. A non-final check needs five in a row (consec
            // reaches 5) and returns a transform from that run.
            int consec = 1;
            for (int i = 0; i < all.Count - 1; i++)
            {
                var l = all[i];
                var r = all[i + 1];
                consec = TransformsMatch(l, r, 1, 1, 0.01f) ? consec + 1 : 1;
                if (consec > cnt)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Both offsets must be within the threshold before angle and scale are compared. Scale
        /// uses relative difference: 1.000 and 1.005 differ by 0.005/1.005, about 0.5%, which is
        /// under 0.01.
        /// </summary>
        private static bool TransformsMatch(Matrix3x3 left, Matrix3x3 right, float offsetThreshold, float angleThreshold, float relativeScaleThreshold)
        {
            if (Math.Abs(left.V02 - right.V02) < offsetThreshold && Math.Abs(left.V12 - right.V12) < offsetThreshold)
            {
                var angleL = left.GetRotationDegrees();
                var angleR = right.GetRotationDegrees();
                if (Math.Abs(angleL - angleR) < angleThreshold)
                {
                    var scaleL = left.GetScale();
                    var scaleR = right.GetScale();
                    if (Math.Abs(scaleL - scaleR) / Math.Max(scaleL, scaleR) < relativeScaleThreshold)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every key must be within 0.01. The matches are checked after every tenth one so a solve
        /// can stop early. After the loop the stricter check runs first, then the looser final one.
        /// </summary>
        private static Matrix3x3? GetTransform(List<Quad> fieldQuads, QuadIndex index)
        {
            var possibleMatches = new List<Tuple<Quad, Quad>>();
            foreach (var q in fieldQuads)
            {
                var match = index.Lookup(q.Keys, 0.01f);
                if (match != null)
                {
                    possibleMatches.Add(Tuple.Create(q, match));
                    if (possibleMatches.Count % 10 == 0)
                    {
                        var tm = CheckResults(possibleMatches, false);
                        if (tm.HasValue)
                        {
                            return tm.Value;
                        }
                    }
                }
            }
            var trans = CheckResults(possibleMatches, false);
            if (!trans.HasValue)
            {
                return CheckResults(possibleMatches, true);
            }
            return trans.Value;
        }

        public bool Solve(Bitmap frameBitmap)
        {
            int takeStars = 20;
            // Cleared first, so an early return or a failure never leaves an earlier frame's
            // transform in Result.
            _result = null;
            Stars = DetectStars(_starDetector, frameBitmap, takeStars);

            // Too few stars: returns before any timing or logging.
            if (Stars.Count < 5)
            {
                return false;
            }
            var idx = GetIndex();
            if (XStretch != 1)
            {
                // The X scaling is applied before quads are built, so field shapes are compared
                // after that correction.
                Stars = Stars.Select(x => x.ScaleX(XStretch)).ToList();
            }
            var sw = Stopwatch.StartNew();
            // Smallest quads come first, so they are looked up first.
            var fieldQuads = new ExhaustiveQuadBuilder(Stars.Take(takeStars)).Execute().OrderBy(x => x.MaxDist).ToList();
            try
            {
                var trans = GetTransform(fieldQuads, idx);
                if (trans.HasValue)
                {
                    _result = trans.Value;
                }
            }
            finally
            {
                // Runs in finally, so the time is recorded and logged even if GetTransform throws.
                this.SolveTime = sw.ElapsedMilliseconds;
                string message = _result.HasValue ? "Solved" : "Failed to solve";
                Trace.WriteLine($"{message} in {this.SolveTime}ms");
            }
            return _result.HasValue;
        }

        public long SolveTime { get; set; }
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public List<StarInfo> Stars { get; set; }
        public Matrix3x3 Result
        {
            // An unsolved frame reports the identity transform rather than failing.
            get
            {
                if (_result == null)
                {
                    return Matrix3x3.Identity;
                }
                return _result.Value;
            }
        }
    }
}
