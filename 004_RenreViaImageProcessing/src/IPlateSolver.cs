/*
 * Solve takes a Bitmap and returns success; SolveTime, Stars and a Matrix3x3 Result are read-only
 * outputs.
 */
using AForge.Math;
using System.Drawing;
using System.Collections.Generic;

namespace RenreVia.ImageProcessing
{
    public interface IPlateSolver
    {
        bool Solve(Bitmap bm);

        long SolveTime { get; }

        List<StarInfo> Stars { get; }
        Matrix3x3 Result { get; }
    }
}
