// Stands in for AForge.Math.Matrix3x3 (AForge.Math.dll): a 3x3 float matrix, V<row><column>.
using System;

namespace AForge.Math
{
    public struct Matrix3x3
    {
        public float V00, V01, V02;
        public float V10, V11, V12;
        public float V20, V21, V22;

        public static Matrix3x3 Identity => new Matrix3x3 { V00 = 1, V11 = 1, V22 = 1 };

        public float Determinant =>
            V00 * (V11 * V22 - V12 * V21)
            - V01 * (V10 * V22 - V12 * V20)
            + V02 * (V10 * V21 - V11 * V20);

        /// <summary>Row by row: V00, V01, V02, V10 ... V22.</summary>
        public float[] ToArray() => new[] { V00, V01, V02, V10, V11, V12, V20, V21, V22 };

        /// <summary>Inverse by the adjugate; a singular matrix throws ArgumentException.</summary>
        public Matrix3x3 Inverse()
        {
            var det = Determinant;
            if (det == 0)
                throw new ArgumentException("Cannot calculate inverse of the matrix since it is singular.");
            var id = 1f / det;
            return new Matrix3x3
            {
                V00 = (V11 * V22 - V12 * V21) * id,
                V01 = (V02 * V21 - V01 * V22) * id,
                V02 = (V01 * V12 - V02 * V11) * id,
                V10 = (V12 * V20 - V10 * V22) * id,
                V11 = (V00 * V22 - V02 * V20) * id,
                V12 = (V02 * V10 - V00 * V12) * id,
                V20 = (V10 * V21 - V11 * V20) * id,
                V21 = (V01 * V20 - V00 * V21) * id,
                V22 = (V00 * V11 - V01 * V10) * id,
            };
        }

        public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
        {
            return new Matrix3x3
            {
                V00 = a.V00 * b.V00 + a.V01 * b.V10 + a.V02 * b.V20,
                V01 = a.V00 * b.V01 + a.V01 * b.V11 + a.V02 * b.V21,
                V02 = a.V00 * b.V02 + a.V01 * b.V12 + a.V02 * b.V22,
                V10 = a.V10 * b.V00 + a.V11 * b.V10 + a.V12 * b.V20,
                V11 = a.V10 * b.V01 + a.V11 * b.V11 + a.V12 * b.V21,
                V12 = a.V10 * b.V02 + a.V11 * b.V12 + a.V12 * b.V22,
                V20 = a.V20 * b.V00 + a.V21 * b.V10 + a.V22 * b.V20,
                V21 = a.V20 * b.V01 + a.V21 * b.V11 + a.V22 * b.V21,
                V22 = a.V20 * b.V02 + a.V21 * b.V12 + a.V22 * b.V22,
            };
        }

        public static Vector3 operator *(Matrix3x3 m, Vector3 v)
        {
            return new Vector3(
                m.V00 * v.X + m.V01 * v.Y + m.V02 * v.Z,
                m.V10 * v.X + m.V11 * v.Y + m.V12 * v.Z,
                m.V20 * v.X + m.V21 * v.Y + m.V22 * v.Z);
        }

        public static Matrix3x3 operator *(Matrix3x3 m, float f)
        {
            return new Matrix3x3
            {
                V00 = m.V00 * f, V01 = m.V01 * f, V02 = m.V02 * f,
                V10 = m.V10 * f, V11 = m.V11 * f, V12 = m.V12 * f,
                V20 = m.V20 * f, V21 = m.V21 * f, V22 = m.V22 * f,
            };
        }

        public static Matrix3x3 operator +(Matrix3x3 a, Matrix3x3 b)
        {
            return new Matrix3x3
            {
                V00 = a.V00 + b.V00, V01 = a.V01 + b.V01, V02 = a.V02 + b.V02,
                V10 = a.V10 + b.V10, V11 = a.V11 + b.V11, V12 = a.V12 + b.V12,
                V20 = a.V20 + b.V20, V21 = a.V21 + b.V21, V22 = a.V22 + b.V22,
            };
        }

        public override string ToString() => $"[{V00}, {V01}, {V02}; {V10}, {V11}, {V12}; {V20}, {V21}, {V22}]";
    }
}
