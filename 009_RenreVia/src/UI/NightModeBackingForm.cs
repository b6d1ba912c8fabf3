using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.UI
{
    /// <summary>
    /// Night mode: a borderless dark red window kept behind the main window, which is then drawn
    /// at low opacity over it, so the whole screen area turns dim red. The area where the video
    /// shows is painted black, so the image is darkened but not tinted.
    /// </summary>
    public class NightModeBackingForm : Form
    {
        private static readonly Color NightColour = Color.FromArgb(60, 0, 0);
        private Rectangle _blackRect = Rectangle.Empty;

        public NightModeBackingForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = NightColour;
            Text = "RenreVia";
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Sets the video area, in screen coordinates, that is painted black.
        /// </summary>
        public void SetBlackRect(Rectangle screenRect)
        {
            _blackRect = screenRect;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_blackRect.IsEmpty)
                return;
            var clientRect = new Rectangle(PointToClient(_blackRect.Location), _blackRect.Size);
            e.Graphics.FillRectangle(Brushes.Black, clientRect);
        }
    }
}
