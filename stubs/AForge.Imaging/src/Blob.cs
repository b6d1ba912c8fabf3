// Stands in for AForge.Imaging.Blob (AForge.Imaging.dll): one connected object found by BlobCounter.
using System.Drawing;

namespace AForge.Imaging
{
    public class Blob
    {
        public Blob(int id, Rectangle rect, int area, AForge.Point centerOfGravity, Color colorMean)
        {
            ID = id;
            Rectangle = rect;
            Area = area;
            CenterOfGravity = centerOfGravity;
            ColorMean = colorMean;
        }

        public int ID { get; }

        /// <summary>Bounding box of the blob's pixels.</summary>
        public Rectangle Rectangle { get; }

        /// <summary>Number of pixels in the blob.</summary>
        public int Area { get; }

        /// <summary>Area over the bounding box's area, 0..1.</summary>
        public double Fullness => (double)Area / (Rectangle.Width * Rectangle.Height);

        /// <summary>Mean X and Y of the blob's pixels.</summary>
        public AForge.Point CenterOfGravity { get; }

        /// <summary>Mean colour of the blob's pixels (grey images give R = G = B).</summary>
        public Color ColorMean { get; }
    }
}
