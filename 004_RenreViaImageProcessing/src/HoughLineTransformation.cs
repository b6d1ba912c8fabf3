using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// Hough line transform over an 8bpp image, used by LineDetector. Pixels brighter than
    /// PixelThreshold vote for every line through them; a line's intensity is the sum of its votes
    /// over LineWidth neighbouring radii, so a thick line counts as one. Lines are r = x cos(t) +
    /// y sin(t), with x, y measured from the image centre and y pointing up; t in degrees [0, 180).
    /// </summary>
    public class HoughLineTransformation
    {
        private int[,] _map;
        private int _maxRadius;
        private int _maxIntensity;

        public int StepsPerDegree { get; set; } = 1;

        public int MinLineIntensity { get; set; } = 10;

        public int LocalPeakRadius { get; set; } = 4;

        public int PixelThreshold { get; set; }

        public int LineWidth { get; set; } = 1;

        public void ProcessImage(Bitmap image)
        {
            if (image.PixelFormat != PixelFormat.Format8bppIndexed)
                throw new ArgumentException("Hough transform needs an 8bpp image");

            int width = image.Width, height = image.Height;
            int steps = 180 * Math.Max(1, StepsPerDegree);
            double halfW = width / 2.0, halfH = height / 2.0;
            _maxRadius = (int)Math.Ceiling(Math.Sqrt(halfW * halfW + halfH * halfH));
            var votes = new int[steps, 2 * _maxRadius + 1];
            var cos = new double[steps];
            var sin = new double[steps];
            for (int t = 0; t < steps; t++)
            {
                var a = t * Math.PI / steps;
                cos[t] = Math.Cos(a);
                sin[t] = Math.Sin(a);
            }

            var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            try
            {
                var row = new byte[data.Stride];
                for (int y = 0; y < height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                    var yc = halfH - y;
                    for (int x = 0; x < width; x++)
                    {
                        if (row[x] <= PixelThreshold)
                            continue;
                        var xc = x - halfW;
                        for (int t = 0; t < steps; t++)
                            votes[t, (int)Math.Round(xc * cos[t] + yc * sin[t]) + _maxRadius]++;
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            // Sum each radius with its neighbours across the line's width.
            int half = Math.Max(0, LineWidth - 1) / 2;
            int radii = votes.GetLength(1);
            _map = new int[steps, radii];
            _maxIntensity = 0;
            for (int t = 0; t < steps; t++)
                for (int r = 0; r < radii; r++)
                {
                    int sum = 0;
                    for (int d = Math.Max(0, r - half); d <= Math.Min(radii - 1, r + half); d++)
                        sum += votes[t, d];
                    _map[t, r] = sum;
                    _maxIntensity = Math.Max(_maxIntensity, sum);
                }
        }

        /// <summary>
        /// Local peaks of at least MinLineIntensity and minIntensity times the strongest line,
        /// strongest first.
        /// </summary>
        public HoughLine[] GetLinesByRelativeIntensity(double minIntensity)
        {
            if (_map == null || _maxIntensity == 0)
                return new HoughLine[0];

            int steps = _map.GetLength(0), radii = _map.GetLength(1);
            int tr = Math.Max(1, LocalPeakRadius);
            int rr = Math.Max(tr, LineWidth);
            var lines = new List<HoughLine>();
            for (int t = 0; t < steps; t++)
                for (int r = 0; r < radii; r++)
                {
                    int v = _map[t, r];
                    if (v < MinLineIntensity || v < minIntensity * _maxIntensity || !IsPeak(t, r, tr, rr))
                        continue;
                    lines.Add(new HoughLine((double)t / Math.Max(1, StepsPerDegree), r - _maxRadius, v, (double)v / _maxIntensity));
                }
            lines.Sort();
            return lines.ToArray();
        }

        /// <summary>
        /// No neighbour within the peak window is stronger; among equals the first one scanned
        /// wins. The angle wraps round at 180 degrees, where the radius changes sign.
        /// </summary>
        private bool IsPeak(int t, int r, int tr, int rr)
        {
            int steps = _map.GetLength(0), radii = _map.GetLength(1);
            int v = _map[t, r];
            for (int dt = -tr; dt <= tr; dt++)
                for (int dr = -rr; dr <= rr; dr++)
                {
                    if (dt == 0 && dr == 0)
                        continue;
                    int tt = t + dt, r2 = r + dr;
                    if (tt < 0 || tt >= steps)
                    {
                        tt = (tt + steps) % steps;
                        r2 = 2 * _maxRadius - r2;
                    }
                    if (r2 < 0 || r2 >= radii)
                        continue;
                    int w = _map[tt, r2];
                    bool before = dt < 0 || (dt == 0 && dr < 0);
                    if (w > v || (w == v && before))
                        return false;
                }
            return true;
        }
    }
}
