/*
 * Four float keys describing a quad's shape, compared one component at a time within a tolerance.
 */
using System;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class QuadKeys
    {
        public QuadKeys(float cx, float cy, float dx, float dy)
        {
            CX = cx;
            CY = cy;
            DX = dx;
            DY = dy;
        }

        public float CX { get; }
        public float CY { get; }
        public float DX { get; }
        public float DY { get; }

        /// <summary>
        /// True only when each of CX, CY, DX and DY differs by at most the tolerance; the bound is
        /// inclusive.
        /// </summary>
        public bool Matches(QuadKeys other, float tolerance)
        {
            return Math.Abs(CX - other.CX) <= tolerance &&
                Math.Abs(CY - other.CY) <= tolerance &&
                Math.Abs(DX - other.DX) <= tolerance &&
                Math.Abs(DY - other.DY) <= tolerance;
        }

        public override string ToString()
        {
            return $"C={CX},{CY}; D={DX},{DY}";
        }
    }
}
