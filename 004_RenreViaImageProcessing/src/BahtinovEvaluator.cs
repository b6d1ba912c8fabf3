using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// Measures focus from a Bahtinov mask pattern: finds the three diffraction spikes with
    /// LineDetector, takes the two outer ones' crossing point and reports, as Offset, the signed
    /// distance in pixels of the middle spike from it. Zero is perfect focus.
    /// </summary>
    public class BahtinovEvaluator
    {
        /// <summary>
        /// Lines closer in angle than this count as the same spike.
        /// </summary>
        private const double MinAngleSeparation = 3;

        private readonly Bitmap _bitmap;
        private LineInfo _middle;
        private LineInfo[] _outer;
        private PointF _crossing;

        public BahtinovEvaluator(Bitmap bitmap)
        {
            _bitmap = bitmap;
            PixelThreshold = 64;
            LinesPerDegree = 1;
            LineWidth = 5;
        }

        public int PixelThreshold { get; set; }
        public int LinesPerDegree { get; set; }
        public int LineWidth { get; set; }

        public double Offset { get; private set; }

        public string FailureCause { get; private set; }

        public bool Execute()
        {
            var detector = new LineDetector(_bitmap)
            {
                PixelThreshold = PixelThreshold,
                LinesPerDegree = LinesPerDegree,
                LineWidth = LineWidth
            };
            if (!detector.Execute())
                return Fail("Too many bright pixels: reduce exposure or gain");

            // The strongest line of each distinct direction, three at most.
            var spikes = new List<LineInfo>();
            foreach (var line in detector.Lines ?? new List<LineInfo>())
            {
                if (spikes.All(s => Math.Abs(AngleBetween(s.Angle, line.Angle)) >= MinAngleSeparation))
                    spikes.Add(line);
                if (spikes.Count == 3)
                    break;
            }
            if (spikes.Count < 3)
                return Fail($"Found {spikes.Count} of the 3 Bahtinov lines");

            // The middle spike lies between the other two: seen from it, they turn opposite ways.
            for (var i = 0; i < 3; i++)
            {
                var a = spikes[(i + 1) % 3];
                var b = spikes[(i + 2) % 3];
                if (Math.Sign(AngleBetween(spikes[i].Angle, a.Angle)) != Math.Sign(AngleBetween(spikes[i].Angle, b.Angle)))
                {
                    _middle = spikes[i];
                    _outer = new[] { a, b };
                    break;
                }
            }
            if (_middle == null)
                return Fail("The 3 lines do not form a Bahtinov pattern");

            if (!Intersect(_outer[0], _outer[1], out _crossing))
                return Fail("The outer lines are parallel");

            // Signed distance of the crossing from the middle line r = x cos(t) + y sin(t).
            var t = _middle.Angle * Math.PI / 180;
            Offset = _crossing.X * Math.Cos(t) + _crossing.Y * Math.Sin(t) - _middle.Radius;
            FailureCause = null;
            return true;
        }

        /// <summary>
        /// Draws the three spikes (middle one red, outer ones green) and the outer lines' crossing.
        /// </summary>
        public void Markup(Graphics graphics, int width, int height)
        {
            if (_middle == null)
                return;
            var rc = new Rectangle(0, 0, width, height);
            using (var outerPen = new Pen(Color.LimeGreen, 1))
            using (var middlePen = new Pen(Color.Red, 1))
            {
                foreach (var line in _outer)
                    line.DrawLine(graphics, rc, outerPen);
                _middle.DrawLine(graphics, rc, middlePen);
                // Line coordinates have their origin at the centre with y up.
                var x = width / 2 + _crossing.X;
                var y = height / 2 - _crossing.Y;
                graphics.DrawEllipse(middlePen, x - 5, y - 5, 10, 10);
            }
        }

        private bool Fail(string cause)
        {
            FailureCause = cause;
            _middle = null;
            return false;
        }

        /// <summary>
        /// Signed difference b - a of two line directions, in degrees within (-90, 90].
        /// </summary>
        private static double AngleBetween(double a, double b)
        {
            var d = (b - a) % 180;
            if (d > 90) d -= 180;
            if (d <= -90) d += 180;
            return d;
        }

        private static bool Intersect(LineInfo l1, LineInfo l2, out PointF point)
        {
            double t1 = l1.Angle * Math.PI / 180, t2 = l2.Angle * Math.PI / 180;
            double a1 = Math.Cos(t1), b1 = Math.Sin(t1), a2 = Math.Cos(t2), b2 = Math.Sin(t2);
            var det = a1 * b2 - a2 * b1;
            if (Math.Abs(det) < 1e-9)
            {
                point = PointF.Empty;
                return false;
            }
            point = new PointF((float)((l1.Radius * b2 - l2.Radius * b1) / det), (float)((a1 * l2.Radius - a2 * l1.Radius) / det));
            return true;
        }
    }
}
