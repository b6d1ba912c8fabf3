/*
 * Selects the third reticule, Circles, and paints it onto a 300 × 300 bitmap to sample a pixel on
 * its outer ring. It then resizes the rings with a right-button move and samples again.
 */
using System.Drawing;
using System.Windows.Forms;
using RenreVia.Models;
using Xunit;

namespace RenreVia.Tests.Models
{
    public class ReticulesTests
    {
        [Fact]
        public void CircleReticuleDrawsRingsAndARightDragResizesThem()
        {
            var reticules = new Reticules();
            // No reticule is selected at first; selecting one makes the set visible.
            Assert.False(reticules.IsVisible);
            reticules.SelectedReticule = reticules[2];
            Assert.True(reticules.IsVisible);
            Assert.Equal("Circles", reticules.SelectedReticule.Name);

            var size = new Size(300, 300);
            using (var bitmap = new Bitmap(size.Width, size.Height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    reticules.SelectedReticule.Paint(g, size);
                // Outer ring radius 100 about the centre (150, 150).
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(250, 150).ToArgb());
            }

            // The move goes to (210, 150), 60 pixels right of the centre, and must report true.
            Assert.True(reticules.SelectedReticule.OnMouseMove(new MouseEventArgs(MouseButtons.Right, 0, 210, 150, 0), Point.Empty, size));
            using (var bitmap = new Bitmap(size.Width, size.Height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    reticules.SelectedReticule.Paint(g, size);
                // After the drag a ring passes through x = 210 and no ring passes through the old
                // outer radius at x = 250.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(210, 150).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(250, 150).ToArgb());
            }
        }
    }
}
