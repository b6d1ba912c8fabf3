// Stands in for AForge.Math.Vector3 (AForge.Math.dll): a 3-component float vector.
using System;

namespace AForge.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Sum of the squared components.</summary>
        public float Square => X * X + Y * Y + Z * Z;

        public float Norm => (float)System.Math.Sqrt(Square);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);

        /// <summary>
        /// Formats in the current culture, whereas AForge formats with the invariant culture.
        /// </summary>
        public override string ToString() => $"{X}, {Y}, {Z}";
    }
}
