/*
 * A named reticule overlay that paints at a given window size, handles mouse moves, and resets.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.UI.Reticules
{
    public interface IReticuleDrawer
    {
        bool OnMouseMove(MouseEventArgs e, Point offset, Size windowSize);

        string Name { get; }

        void Paint(Graphics graphics, Size windowSize);

        void Reset();
    }
}
