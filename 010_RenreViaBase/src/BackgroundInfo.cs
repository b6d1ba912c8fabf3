using System.Drawing;

namespace RenreVia.Base
{
    // A class that holds cached information about the background intensity in an image
    public class BackgroundInfo
    {
        /// <summary>
        /// The array is held by reference, so a caller changing it afterwards changes what this
        /// object reports.
        /// </summary>
        private readonly int[] _centileData;

        public BackgroundInfo(int[] centileData, Rectangle rectangle)
        {
            _centileData = centileData;
            BoundingRectangle = rectangle;
        }

        public Rectangle BoundingRectangle { get; }

        public int[] GetCentileBrightnessess()
        {
            return _centileData;
        }
    }
}
