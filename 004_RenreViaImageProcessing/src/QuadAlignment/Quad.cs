using System;
using AForge.Math;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    /// <summary>
    /// Four stars described by a shape code that does not change with shift, rotation or scale
    /// (as astrometry.net does it): the widest pair A, B is mapped to (0,0) and (1,1), and the
    /// other two stars C, D then give the keys (CX, CY, DX, DY). The order is fixed so that CX &lt;=
    /// DX and CX + DX &lt;= 1, which makes the keys the same whatever order the stars came in.
    /// </summary>
    public class Quad
    {
        private readonly Vector2[] _points;

        public Quad(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            var p = new[] { p1, p2, p3, p4 };
            int ia = 0, ib = 1;
            float max = -1;
            for (int i = 0; i < 4; i++)
                for (int j = i + 1; j < 4; j++)
                {
                    var d = (p[i] - p[j]).Length;
                    if (d > max)
                    {
                        max = d;
                        ia = i;
                        ib = j;
                    }
                }
            MaxDist = max;
            int ic = -1, id = -1;
            for (int i = 0; i < 4; i++)
            {
                if (i == ia || i == ib) continue;
                if (ic < 0) ic = i; else id = i;
            }

            // Any two stars at (almost) the same place give no usable shape.
            float minDist = float.MaxValue;
            for (int i = 0; i < 4; i++)
                for (int j = i + 1; j < 4; j++)
                    minDist = Math.Min(minDist, (p[i] - p[j]).Length);
            Degenerate = MaxDist <= 1e-6f || minDist <= MaxDist * 1e-3f;

            var a = p[ia];
            var b = p[ib];
            var c = Code(a, b, p[ic]);
            var d2 = Code(a, b, p[id]);
            if (c.X + d2.X > 1)
            {
                // Swapping A and B turns each code (x, y) into (1 - x, 1 - y).
                var t = a; a = b; b = t;
                c = new Vector2(1 - c.X, 1 - c.Y);
                d2 = new Vector2(1 - d2.X, 1 - d2.Y);
            }
            var pc = p[ic];
            var pd = p[id];
            if (c.X > d2.X)
            {
                var t = c; c = d2; d2 = t;
                var tp = pc; pc = pd; pd = tp;
            }
            _points = new[] { a, b, pc, pd };
            Keys = new QuadKeys(c.X, c.Y, d2.X, d2.Y);
        }

        /// <summary>The stars in key order: A, B (widest pair), C, D.</summary>
        public Vector2[] Points => (Vector2[])_points.Clone();

        /// <summary>Distance between the two stars furthest apart.</summary>
        public float MaxDist { get; }

        /// <summary>True when stars coincide, so the shape code means nothing.</summary>
        public bool Degenerate { get; }

        public QuadKeys Keys { get; }

        /// <summary>
        /// Position of q in the frame where a is (0,0) and b is (1,1): a rotation and scale taking
        /// the vector a→b onto (1,1), done as complex division.
        /// </summary>
        private static Vector2 Code(Vector2 a, Vector2 b, Vector2 q)
        {
            var v = b - a;
            var w = q - a;
            // (w / v) * (1 + i)
            var den = v.X * v.X + v.Y * v.Y;
            var re = (w.X * v.X + w.Y * v.Y) / den;
            var im = (w.Y * v.X - w.X * v.Y) / den;
            return new Vector2(re - im, re + im);
        }

        /// <summary>
        /// Least-squares affine transform taking this quad's stars onto the other quad's (matched
        /// in key order): x' = V00 x + V01 y + V02, y' = V10 x + V11 y + V12. Null when the stars
        /// do not fix a transform or the fit leaves a star off by more than 5% of the target size.
        /// </summary>
        public Matrix3x3? GetTransformTo(Quad other)
        {
            var src = _points;
            var dst = other._points;
            // Normal equations for [x y 1] * [a b c]^T = x' (and the same for y').
            double sxx = 0, sxy = 0, sx = 0, syy = 0, sy = 0, n = 4;
            double bx0 = 0, bx1 = 0, bx2 = 0, by0 = 0, by1 = 0, by2 = 0;
            for (int i = 0; i < 4; i++)
            {
                double x = src[i].X, y = src[i].Y;
                sxx += x * x; sxy += x * y; sx += x; syy += y * y; sy += y;
                bx0 += x * dst[i].X; bx1 += y * dst[i].X; bx2 += dst[i].X;
                by0 += x * dst[i].Y; by1 += y * dst[i].Y; by2 += dst[i].Y;
            }
            var m = new[,] { { sxx, sxy, sx }, { sxy, syy, sy }, { sx, sy, n } };
            var rx = Solve3(m, bx0, bx1, bx2);
            var ry = Solve3(m, by0, by1, by2);
            if (rx == null || ry == null)
                return null;
            var t = new Matrix3x3
            {
                V00 = (float)rx[0], V01 = (float)rx[1], V02 = (float)rx[2],
                V10 = (float)ry[0], V11 = (float)ry[1], V12 = (float)ry[2],
                V22 = 1
            };
            for (int i = 0; i < 4; i++)
            {
                var mapped = t * new Vector3(src[i].X, src[i].Y, 1);
                var err = new Vector2(mapped.X - dst[i].X, mapped.Y - dst[i].Y).Length;
                if (err > other.MaxDist * 0.05f)
                    return null;
            }
            return t;
        }

        /// <summary>Cramer's rule; null when the system is singular.</summary>
        private static double[] Solve3(double[,] m, double b0, double b1, double b2)
        {
            double det = Det(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
            if (Math.Abs(det) < 1e-12)
                return null;
            return new[]
            {
                Det(b0, m[0, 1], m[0, 2], b1, m[1, 1], m[1, 2], b2, m[2, 1], m[2, 2]) / det,
                Det(m[0, 0], b0, m[0, 2], m[1, 0], b1, m[1, 2], m[2, 0], b2, m[2, 2]) / det,
                Det(m[0, 0], m[0, 1], b0, m[1, 0], m[1, 1], b1, m[2, 0], m[2, 1], b2) / det,
            };
        }

        private static double Det(double a, double b, double c, double d, double e, double f, double g, double h, double i)
        {
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }

        public override string ToString() => $"Quad {Keys}, MaxDist {MaxDist}";
    }
}
