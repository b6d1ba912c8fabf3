using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.UI.Reticules
{
    /// <summary>
    /// Three concentric circles and a small centre cross. A left drag moves it; a right drag sets
    /// the outer circle's radius to the cursor's distance from the centre.
    /// </summary>
    class CircleReticuleDrawer : ReticuleBase
    {
        private const int DefaultRadius = 100;
        private int _radius = DefaultRadius;

        public override void Paint(Graphics graphics, Size windowSize)
        {
            _windowSize = windowSize;
            var x = XPosition;
            var y = YPosition;
            for (var i = 1; i <= 3; i++)
            {
                var r = _radius * i / 3;
                graphics.DrawEllipse(Pens.Red, x - r, y - r, 2 * r, 2 * r);
            }
            graphics.DrawLine(Pens.Red, x - 5, y, x + 5, y);
            graphics.DrawLine(Pens.Red, x, y - 5, x, y + 5);
        }

        public override string Name => "Circles";

        public override bool OnMouseMove(MouseEventArgs e, Point offset, Size windowSize)
        {
            if (base.OnMouseMove(e, offset, windowSize))
                return true;
            if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                var dx = e.X + offset.X - XPosition;
                var dy = e.Y + offset.Y - YPosition;
                _radius = Math.Max(3, (int)Math.Sqrt(dx * dx + dy * dy));
                return true;
            }
            return false;
        }

        public override void Reset()
        {
            _radius = DefaultRadius;
            base.Reset();
        }
    }
}
