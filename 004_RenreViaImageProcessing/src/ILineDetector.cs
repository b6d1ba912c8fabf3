/*
 * Line detection contract: Execute returns success, Lines exposes LineInfo results, three integer
 * settings tune detection, and DrawLine draws one line.
 */
using AForge.Math;
using System.Drawing;
using System.Collections.Generic;

namespace RenreVia.ImageProcessing
{
    public interface ILineDetector
    {
        bool Execute();
        List<LineInfo> Lines { get; }

        int PixelThreshold { get; set; }
        int LinesPerDegree { get; set; }
        int LineWidth { get; set; }

        void DrawLine(LineInfo line, Pen pen);
    }
}
