/*
 * Draws a red double crosshair centred on the reticule position and rotated by a stored angle. It
 * uses two pairs of parallel lines six pixels apart. A left-button drag moves it through the base
 * class, and a right-button drag turns it toward the cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.UI.Reticules
{
    class DoubleCrossReticule : ReticuleBase
    {
        private float angle = 45;
        public override void Paint(Graphics graphics, Size windowSize)
        {
            _windowSize = windowSize;

            graphics.TranslateTransform(XPosition, YPosition);
            graphics.RotateTransform(angle);
            // A half-length of width plus height is longer than the window diagonal, so with the
            // centre inside the window the lines reach past every edge at any angle.
            var size = windowSize.Width + windowSize.Height;
            graphics.DrawLine(Pens.Red, new Point(-size, -3), new Point(size, -3));
            graphics.DrawLine(Pens.Red, new Point(-size, 3), new Point(size, 3));
            graphics.DrawLine(Pens.Red, new Point(-3, -size), new Point(-3, size));
            graphics.DrawLine(Pens.Red, new Point(3, -size), new Point(3, size));
            // This undoes the translate and rotate so later drawing on the same Graphics is not
            // shifted.
            graphics.ResetTransform();
        }

        public override string Name => "Crosshairs";

        public override bool OnMouseMove(MouseEventArgs e, Point offset, Size windowSize)
        {
            // The left button is checked first, so dragging with both buttons moves the reticule
            // instead of rotating it.
            if (base.OnMouseMove(e, offset, windowSize))
            {
                return true;
            }
            else if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                int vectorX = e.X - XPosition;
                int vectorY = e.Y - YPosition;
                // Atan2 gives the angle from the centre to the cursor in radians, converted here
                // to degrees for RotateTransform; a cursor straight below the centre gives 90.
                angle = (float)(Math.Atan2(vectorY, vectorX) * 180 / Math.PI);
                return true;
            }

            return false;
        }

        public override void Reset()
        {
            angle = 45f;
            base.Reset();
        }
    }
}
