/*
 * Drawing surface in the style of System.Drawing.Graphics, for text, lines and shapes drawn
 * through a transform that can be saved and restored.
 */
using System.Drawing;

namespace RenreVia.Base
{
    public interface IGraphics
    {
        /// <summary>
        /// The object Save returns is the token to hand back to Restore, bracketing transform
        /// changes.
        /// </summary>
        object Save();
        SizeF MeasureString(string text, Font font);
        void TranslateTransform(float xoffset, float yoffset);
        void ScaleTransform(float scaleX, float scaleY);
        void RotateTransform(float angle);
        void DrawString(string text, Font font, Brush brush, float x, float y);
        void DrawString(string text, Font font, Brush brush, PointF location);
        void Restore(object state);
        void DrawLine(Pen pen, PointF start, PointF end);
        void DrawLine(Pen pen, float x1, float y1, float x2, float y2);
        void ResetTransform();
        void DrawEllipse(Pen pen, float x, float y, float dx, float dy);
        /// <summary>
        /// SaveState returns a disposable, so a using block can scope a saved state.
        /// </summary>
        System.IDisposable SaveState();
        void DrawRectangle(Pen pen, RectangleF rectangle);
        void FillRectangle(Brush brush, RectangleF rectangleF);
        RectangleF ClipBounds { get; }
    }
}
