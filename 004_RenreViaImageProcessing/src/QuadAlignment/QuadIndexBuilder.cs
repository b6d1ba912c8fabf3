/*
 * Collects quads from one star list over many grids and wraps them in a QuadIndex. Index can be
 * called repeatedly with other areas and grid sizes. Quads accumulate across calls, and the shared
 * QuadBuilder skips star combinations used by any earlier grid. GetIndex belongs after the Index
 * calls, since it copies the star count and indexes only the quads gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using RenreVia.Base.Utilities;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class QuadIndexBuilder
    {
        private List<StarInfo> _stars;
        private QuadBuilder _qb;
        private List<Quad> _quads;
        public QuadIndexBuilder(IEnumerable<StarInfo> stars)
        {
            _stars = stars.ToList();
            _qb = new QuadBuilder();
            _quads = new List<Quad>();
        }

        /// <summary>
        /// Stays zero until GetIndex copies it from the QuadBuilder.
        /// </summary>
        public int StarCount { get; private set; }

        public void Index(RectangleF area, float minGridSize, float maxGridSize, float gridSizeStep, int starsPerGridCell)
        {
            Tracer.Trace(LogLevel.Debug, string.Format("Building QuadIndex from {0} stars", _stars.Count));
            var stars = _stars;
            // Each grid size gets four grids: the area as given, and the area shifted half a cell
            // in x, in y and in both. Stars split by a cell edge in one grid can then share a cell
            // in another. Sizes 50 to 95 in steps of 10 give 50, 60, 70, 80 and 90, so twenty
            // grids.
            for (var gridSize = minGridSize; gridSize <= maxGridSize; gridSize += gridSizeStep)
            {
                var subGridSize = starsPerGridCell;
                _quads.AddRange(_qb.BuildFrom(new StarSelector(stars).CalculateGrid(area, gridSize, subGridSize)));
                _quads.AddRange(_qb.BuildFrom(new StarSelector(stars).CalculateGrid(Offset(area, gridSize / 2, 0), gridSize, subGridSize)));
                _quads.AddRange(_qb.BuildFrom(new StarSelector(stars).CalculateGrid(Offset(area, 0, gridSize / 2), gridSize, subGridSize)));
                _quads.AddRange(_qb.BuildFrom(new StarSelector(stars).CalculateGrid(Offset(area, gridSize / 2, gridSize / 2), gridSize, subGridSize)));
            }
        }

        public QuadIndex GetIndex()
        {
            StarCount = _qb.StarCount;
            return new QuadIndex(_quads);
        }

        private static RectangleF Offset(RectangleF area, float dx, float dy)
        {
            var ret = area;
            ret.Offset(dx, dy);
            return ret;
        }
    }
}
