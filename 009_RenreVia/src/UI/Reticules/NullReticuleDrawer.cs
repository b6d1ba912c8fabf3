/*
 * A selectable reticule choice that draws nothing and is listed as No Reticule.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.UI.Reticules
{
    class NullReticuleDrawer : ReticuleBase
    {
        public override void Paint(Graphics graphics, Size windowSize)
        {
        }

        public override string Name => "No Reticule";
    }
}
