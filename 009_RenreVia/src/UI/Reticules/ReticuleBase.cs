/*
 * A base for reticules that keeps the centre as fractions of the window size, starting at the
 * middle. This lets the reticule stay at the same relative spot when the window resizes. A
 * left-button drag sets the position, and Reset recentres it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.UI.Reticules
{
    abstract class ReticuleBase : IReticuleDrawer
    {
        protected double xPos = 0.5;
        protected double yPos = 0.5;
        protected Size _windowSize;

        public abstract void Paint(Graphics graphics, Size windowSize);

        public abstract string Name { get; }
        protected int YPosition => (int)(_windowSize.Height * yPos);
        protected int XPosition => (int)(_windowSize.Width * xPos);

        public virtual bool OnMouseMove(MouseEventArgs e, Point offset, Size windowSize)
        {
            _windowSize = windowSize;
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                Point relLocation = e.Location;
                relLocation.Offset(offset);
                // The offset moves the mouse point into window coordinates before dividing; x 150
                // in a 600-wide window gives 0.25, and points outside the window give values
                // beyond 0 to 1.
                xPos = 1.0 * relLocation.X / windowSize.Width;
                yPos = 1.0 * relLocation.Y / windowSize.Height;
                return true;
            }
            return false;
        }

        public virtual void Reset()
        {
            xPos = 0.5d;
            yPos = 0.5d;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
