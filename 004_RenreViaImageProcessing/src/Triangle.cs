/*
 * Builds a triangle from three positioned points and computes its side lengths and its angles in
 * degrees. It is marked invalid when it is too small, too thin or has repeated angles. A valid
 * triangle can test whether a point lies inside it and derive a ratio from the first interior
 * point. It also expresses its corners as a matrix ordered by angle, so CalculateTransformTo can
 * find the affine map onto another triangle's corners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AForge;
using AForge.Math;
using RenreVia.Base.Utilities;


namespace RenreVia.ImageProcessing
{
    [DebuggerDisplay("{SmallestAngle}, {LargestAngle}, {Perimeter}")]
    public class Triangle<T> where T : Positioned
    {
        public T A { get; }

        public T B { get; }

        public T C { get; }

        /// <summary>
        /// Angles are in degrees; a triangle whose smallest angle is below this reports IsInvalid.
        /// </summary>
        private const int MinimumAngle = 20;
        private readonly bool _duplicatedAngles;
        private float _maxX;
        private float _minX;
        private float _maxY;
        private float _minY;

        public Triangle(T a, T b, T c, float minPerimiter)
        {
            A = a;
            B = b;
            C = c;
            AC = Distance(A, C);
            BC = Distance(B, C);
            AB = Distance(A, B);
            // Returning early leaves every angle at 0, so IsInvalid is true for any triangle below
            // the minimum perimeter.
            if (AB + AC + BC < minPerimiter)
                return;
            // Each angle comes from the law of cosines, using the side opposite it; sides 3, 4 and
            // 5 give 90 degrees opposite the 5.
            AngleA = AngleAt(BC, AB, AC);
            AngleB = AngleAt(AC, AB, BC);
            AngleC = AngleAt(AB, AC, BC);
            SmallestAngle = System.Math.Min(System.Math.Min(AngleA, AngleB), AngleC);
            if (SmallestAngle < MinimumAngle)
                return;
            LargestAngle = System.Math.Max(System.Math.Max(AngleA, AngleB), AngleC);
            // Exactly equal angles leave no single smallest or largest vertex, and the ordering in
            // CornersMatrix relies on one.
            if (AngleA == AngleB || AngleB == AngleC)
                _duplicatedAngles = true;

            _maxX = System.Math.Max(System.Math.Max(A.Position.X, B.Position.X), C.Position.X);
            _minX = System.Math.Min(System.Math.Min(A.Position.X, B.Position.X), C.Position.X);
            _maxY = System.Math.Max(System.Math.Max(A.Position.Y, B.Position.Y), C.Position.Y);
            _minY = System.Math.Min(System.Math.Min(A.Position.Y, B.Position.Y), C.Position.Y);
        }

        public void CalculateCheckPoint(IEnumerable<Positioned> points)
        {
            // Only the first interior point is used; if none qualifies, CheckRatio keeps its
            // previous value.
            var checkPoint = points.FirstOrDefault(IsStrictlyWithin);
            if (checkPoint != null)
            {
                var widestToTestAngle = (WidestAnglePoint.Position - checkPoint.Position).Length;
                var smallestToTestAngle = (SmallestAnglePoint.Position - checkPoint.Position).Length;
                // Distance to the widest-angle corner divided by distance to the smallest-angle
                // corner; 6 over 3 gives 2.
                CheckRatio = widestToTestAngle/smallestToTestAngle;
            }
        }

        public float CheckRatio { get; set; }

        private Positioned WidestAnglePoint => LargestAngle == AngleA ? (Positioned) A : (LargestAngle == AngleB ? B : C);

        private Positioned SmallestAnglePoint
            => SmallestAngle == AngleA ? (Positioned) A : (SmallestAngle == AngleB ? B : C);

        private static bool SameSide(Positioned point1, Positioned point2, Positioned line_point_a, Positioned line_point_b)
        {
            var b = line_point_b.Position;
            var a = line_point_a.Position;
            var p = point1.Position;
            var p2 = point2.Position;
            var cp1 = (b - a).CrossProduct(p - a);
            var cp2 = (b - a).CrossProduct(p2 - a);
            // The signs of the two cross products agree when both points lie on the same side of
            // line ab; a zero counts as the same side.
            return cp1 * cp2 >=0;
        }


        private bool PointInTriangleBaryCentric(float x, float y)
        {
            float px = A.Position.X;
            float py = A.Position.Y;
            float qx = B.Position.X;
            float qy = B.Position.Y;
            float rx = C.Position.X;
            float ry = C.Position.Y;

            var det = (qy - ry) * (px - rx) + (rx - qx) * (py - ry);
            var l1 = ((qy - ry) * (x - rx) + (rx - qx) * (y - ry)) / det;
            var l2 = ((ry - py) * (x - rx) + (px - rx) * (y - ry)) / det;
            var l3 = 1 - l1 - l2;
            // l1, l2 and l3 are the point's barycentric weights; all three lying between 0 and 1
            // means the point is inside or on an edge.
            return (0 <= l1 && l1 <= 1) && (0 <= l2 && l2 <= 1) && (0 <= l3 && l3 <= 1);
        }

        private bool PointInTriangleParametric(float x, float y)
        {
            float px = A.Position.X;
            float py = A.Position.Y;
            float qx = B.Position.X;
            float qy = B.Position.Y;
            float rx = C.Position.X;
            float ry = C.Position.Y;

            var area = px * (qy - ry) + py * (rx - qx) + qx * ry - qy * rx;
            // s and t are the point's coordinates along the edges from A; an s outside 0 to 1
            // rules the point out before t is computed.
            var s = (x * (ry - py) + y * (px - rx) - px * ry + py * rx) / area;
            if (s < 0 || s > 1)
                return false;
            var t = (x * (qy - py) + y * (px - qx) - px * qy + py * qx) / -area;
            return 0 <= t && t <= 1 && s + t <= 1;
        }

        private bool PointInTriangle(Positioned point)
        {
            var s1 = SameSide(point, A, B, C);
            var s2 = SameSide(point, B, A, C);
            var s3 = SameSide(point, C, A, B);
            return s1 && s2 && s3;
        }

        public bool IsStrictlyWithin(Positioned positioned)
        {
            var pos = positioned.Position;
            // Points on or beyond the corners' extreme coordinates are rejected before the exact
            // test.
            if (pos.X >= _maxX || pos.X <= _minX || pos.Y >= _maxY || pos.Y <= _minY)
                return false;
            return PointInTriangleParametric(pos.X, pos.Y);
        }

        public float LargestAngle { get; set; }


        public float Perimeter => AB + AC + BC;

        public float SmallestAngle { get; set; }


        public float AC { get; }

        public float BC { get; }

        public float AB { get; }


        public float AngleA { get; }

        public float AngleB { get; }

        public float AngleC { get; }

        /// <summary>
        /// Uses non-short-circuit ORs; any zero side, any repeated angle or a smallest angle under
        /// 20 degrees makes the triangle invalid.
        /// </summary>
        public bool IsInvalid => AC == 0f | BC == 0f | AB == 0f | _duplicatedAngles | SmallestAngle < MinimumAngle;

        public float AngleAt(float opposite, float adj1, float adj2)
        {
            return
                System.Convert.ToSingle(System.Math.Acos((adj1*adj1 + adj2*adj2 - opposite*opposite)/(2*adj1*adj2))*180/System.Math.PI);
        }

        private static float Distance(Positioned p1, Positioned p2)
        {
            return (p1.Position - p2.Position).Length;
        }

        public Matrix3x3 CornersMatrix
        {
            get
            {
                var coords = new[] { A.Position, B.Position, C.Position };
                var angles = new[] { AngleA, AngleB, AngleC }.ToList();
                var maxAngle = angles.Max();
                var indMax = angles.IndexOf(maxAngle);
                var minAngle = angles.Min();
                var indMin = angles.IndexOf(minAngle);
                // Indices 0, 1 and 2 sum to 3, so the middle index follows; angles 30, 90 and 60
                // give min 0, max 1 and mid 2. If min and max share an index, mid becomes 3 and
                // the array access below fails.
                var indMid = 3 - indMax - indMin;
                var m = new Matrix3x3();
                try
                {
                    // Each column holds one corner as x, y, 1, ordered by smallest, middle and
                    // largest angle.
                    m.V00 = coords[indMin].X; //x1
                    m.V10 = coords[indMin].Y; //y1
                    m.V20 = 1;
                    m.V01 = coords[indMid].X;
                    m.V11 = coords[indMid].Y;
                    m.V21 = 1;
                    m.V02 = coords[indMax].X;
                    m.V12 = coords[indMax].Y;
                    m.V22 = 1;
                }
                catch (Exception e)
                {
                    Tracer.TraceException($"Bad Indices for angles {AngleA},{AngleB},{AngleC}; indmax={indMax}, indmin={indMin}, imdmid={indMid}", e);
                    throw;
                }
                return m;
            }
        }
        /// <summary>
        /// The product maps each of this triangle's corner columns onto the matching target corner,
        /// because T * S equals the target matrix; collinear corners make S singular.
        /// </summary>
        public Matrix3x3 CalculateTransformTo(Triangle<T> target)
        {
            //Create transformation
            return (target.CornersMatrix * CornersMatrix.Inverse());
        }
    }
}
