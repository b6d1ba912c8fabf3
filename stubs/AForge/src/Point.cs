// Stands in for AForge.Point (AForge.dll): a point with float coordinates.
using System;

namespace AForge
{
    public struct Point
    {
        public float X;
        public float Y;

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float DistanceTo(Point other)
        {
            var dx = X - other.X;
            var dy = Y - other.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y);
        public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y);

        /// <summary>
        /// Formats in the current culture; AForge uses the invariant culture.
        /// </summary>
        public override string ToString() => $"{X}, {Y}";
    }
}
