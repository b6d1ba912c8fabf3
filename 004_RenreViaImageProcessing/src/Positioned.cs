/*
 * Holds a 2D position that is fixed at construction, plus a brightness that can be changed, and
 * can be built from floats, a PointF or a Vector2.
 */
using System.Drawing;


namespace RenreVia.ImageProcessing
{
    public class Positioned
    {
        public Positioned(float x, float y)
        {
            Position = new Vector2(x, y);
        }

        protected Positioned(PointF pointF)
        {
            Position = new Vector2(pointF.X, pointF.Y);
        }

        public Positioned(Vector2 position)
        {
            Position = position;
        }

        public Vector2 Position { get; }

        public double Brightness { get; set; }
    }
}
