/*
 * Fixed grid of cells spanning a rectangle's size, each filled through AddCell. Cells never added
 * read as empty, so callers can walk every index from 0 to Width-1 and Height-1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class StarGrid
    {
        private readonly GridCell[,] _cells;

        public float GridSize { get; }

        public int Width { get; }
        public int Height { get; }

        public StarGrid(RectangleF bounds, float gridSize)
        {
            GridSize = gridSize;
            // The extra column and row cover any remainder: 800 wide with size 60 gives 13 + 1 =
            // 14 columns.
            int gw = (int)(bounds.Width / gridSize);
            int gh = (int)(bounds.Height / gridSize);
            Width = gw + 1;
            Height = gh + 1;
            _cells = new GridCell[Width, Height];
        }

        public void AddCell(int i, int j, IEnumerable<StarInfo> stars)
        {
            _cells[i, j] = new GridCell(stars);
            // TotalStars grows with each AddCell call, including a call that replaces a cell.
            TotalStars += _cells[i, j].GetStars().Count();
        }

        public int TotalStars { get; private set; }

        public IEnumerable<StarInfo> GetStarsInCell(int i, int j)
        {
            if (_cells[i, j] == null)
            {
                return new StarInfo[0];
            }
            return _cells[i, j].GetStars();
        }
    }

    class GridCell
    {
        private List<StarInfo> _stars;

        public GridCell(IEnumerable<StarInfo> stars)
        {
            // Copied once to a list, so later enumerations all see the same stars.
            _stars = stars.ToList();
        }

        public IEnumerable<StarInfo> GetStars()
        {
            return _stars;
        }
    }
}
