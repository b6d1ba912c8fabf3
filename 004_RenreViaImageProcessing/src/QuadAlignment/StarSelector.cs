/*
 * Splits the star list into a grid of square cells over a bounding rectangle, keeping at most
 * starsPerBox stars per cell. CalculateGrid buckets stars into columns by X, then filters each
 * column by Y row by row and passes each cell to StarGrid.AddCell by column and row index. The
 * list is held by reference.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class StarSelector
    {
        private readonly List<StarInfo> _stars;

        public StarSelector(List<StarInfo> stars)
        {
            _stars = stars;
        }

        public StarGrid CalculateGrid(RectangleF bounds, float gridSize, int starsPerBox)
        {
            var grid = new StarGrid(bounds, gridSize);
            // First, separate into columns
            var columns = new List<List<StarInfo>>();
            // The extra column gives a star at the right edge a bucket; e.g. width 100 and
            // gridSize 30 give 3 + 1 = 4 columns.
            int colCount = (int)((bounds.Right - bounds.Left) / gridSize) + 1;
            for (int i = 0; i < colCount; i++)
            {
                columns.Add(new List<StarInfo>());
            }
            foreach (var star in _stars)
            {
                float col = (star.Position.X - bounds.Left) / gridSize;
                // Stars left of the bounds give a negative col and are skipped, as are those at or
                // past colCount.
                if (col < 0 || col >= colCount)
                {
                    continue;
                }
                columns[(int)col].Add(star);
            }
            int c = 0;
            for (float left = bounds.Left, right = bounds.Left + gridSize; left < bounds.Right; left += gridSize, right += gridSize)
            {
                var column = columns[c];
                int r = 0;
                for (float top = bounds.Top, bottom = bounds.Top + gridSize; top < bounds.Bottom; top += gridSize, bottom += gridSize)
                {
                    float ymin = top;
                    float ymax = bottom;
                    // Both Y limits are inclusive, so a star exactly on a row edge can appear in
                    // two cells; Take keeps the first starsPerBox in list order.
                    var starsInCell = column.Where(s => s.Position.Y >= ymin && s.Position.Y <= ymax).Take(starsPerBox);
                    grid.AddCell(c, r, starsInCell);
                    r++;
                }
                c++;
            }
            return grid;
        }

    }
}
