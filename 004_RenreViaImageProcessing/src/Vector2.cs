using System;
using System.Drawing;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// A 2D position or offset in image (or map) coordinates.
    /// </summary>
    public struct Vector2
    {
        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        public float Length => (float)Math.Sqrt(X * X + Y * Y);

        /// <summary>
        /// Z of the 3D cross product: positive when other turns anticlockwise from this (in x-right,
        /// y-up axes).
        /// </summary>
        public float CrossProduct(Vector2 other)
        {
            return X * other.Y - Y * other.X;
        }

        public PointF ToPointF()
        {
            return new PointF(X, Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public override string ToString() => $"{X}, {Y}";
    }
}
