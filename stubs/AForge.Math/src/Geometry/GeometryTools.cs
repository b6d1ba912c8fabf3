// Stands in for AForge.Math.Geometry.GeometryTools (AForge.Math.dll). The callers import the
// AForge.Math.Geometry namespace; this is the angle helper of that namespace.
using System;

namespace AForge.Math.Geometry
{
    public static class GeometryTools
    {
        /// <summary>
        /// Angle in degrees (0..180) between the vectors start→vector1 and start→vector2.
        /// </summary>
        public static float GetAngleBetweenVectors(AForge.Point startPoint, AForge.Point vector1end, AForge.Point vector2end)
        {
            double x1 = vector1end.X - startPoint.X, y1 = vector1end.Y - startPoint.Y;
            double x2 = vector2end.X - startPoint.X, y2 = vector2end.Y - startPoint.Y;
            double cos = (x1 * x2 + y1 * y2) / (System.Math.Sqrt(x1 * x1 + y1 * y1) * System.Math.Sqrt(x2 * x2 + y2 * y2));
            cos = System.Math.Max(-1, System.Math.Min(1, cos));
            return (float)(System.Math.Acos(cos) * 180.0 / System.Math.PI);
        }
    }
}
