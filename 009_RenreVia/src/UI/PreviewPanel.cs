using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.ViewModels;
using WeifenLuo.WinFormsUI.Docking;

namespace RenreVia.UI
{
    /// <summary>
    /// The live image. Frames arrive through IImageDisplay and are drawn by a GammaPictureBox
    /// sized by the zoom combo ("Fit" keeps the frame's aspect inside the window, a percentage
    /// scales the frame and scrolls). Over the image it paints the selected reticule (left drag
    /// moves it, right drag turns it) and, while area selection is on, the selection rectangle
    /// (left drag draws it; the rectangle in frame pixels goes to Model.Transforms.SelectionRect).
    /// </summary>
    public class PreviewPanel : DockContent, IPreviewWindow, IImageDisplay, Base.Interfaces.IPreviewHost
    {
        private readonly Models.Application _model;
        private readonly ToolbarComboViewModel _zooms;
        private readonly Panel _scrollPanel;
        private readonly GammaPictureBox _pictureBox;
        private Size _frameSize = Size.Empty;
        private Models.MultiCaptureProvider _captureProvider;
        private Point? _selectionStart;
        private Rectangle _selectionScreenRect = Rectangle.Empty;

        public PreviewPanel(Models.Application model, ToolbarComboViewModel zooms)
        {
            _model = model;
            _zooms = zooms;
            Text = "Preview";
            // The preview panel cannot be closed from its tab.
            CloseButtonVisible = false;
            CloseButton = false;
            BackColor = Color.Black;

            _scrollPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Black };
            _pictureBox = new GammaPictureBox { BackColor = Color.Black };
            _scrollPanel.Controls.Add(_pictureBox);
            Controls.Add(_scrollPanel);

            _pictureBox.AfterPaint += PictureBoxOnAfterPaint;
            _pictureBox.MouseMove += PictureBoxOnMouseMove;
            _pictureBox.MouseDown += PictureBoxOnMouseDown;
            _pictureBox.MouseUp += PictureBoxOnMouseUp;
            _pictureBox.MouseEnter += (s, e) => MouseFormActivated?.Invoke(this, EventArgs.Empty);
            _pictureBox.BeforeFrameDisplay += PictureBoxOnBeforeFrameDisplay;
            _scrollPanel.Resize += (s, e) => UpdateVideoLayout();
            _scrollPanel.Scroll += (s, e) => OnVideoRectChanged();
            Move += (s, e) => OnVideoRectChanged();

            // These events may come from other threads; RunOnUIThread brings them to the UI
            // thread.
            _zooms.SelectionChanged += (s, e) => RunOnUIThread(UpdateVideoLayout);
            _model.Reticules.SelectedReticuleChanged += (s, e) => RunOnUIThread(_pictureBox.Invalidate);
            _model.Transforms.PropertyChanged += (s, e) => RunOnUIThread(() =>
            {
                // Turning area selection off also drops a rectangle still being dragged.
                if (!_model.Transforms.AreaSelection)
                    _selectionScreenRect = Rectangle.Empty;
                _pictureBox.Invalidate();
            });
        }

        /// <summary>
        /// Raised when the mouse enters the image.
        /// </summary>
        public event EventHandler MouseFormActivated;

        /// <summary>
        /// Raised when the image moves or changes size on screen; Location is in screen
        /// coordinates.
        /// </summary>
        public event EventHandler<VideoRectChangedEventArgs> VideoRectChanged;

        public class VideoRectChangedEventArgs : EventArgs
        {
            public VideoRectChangedEventArgs(Point location, Size size)
            {
                Location = location;
                Size = size;
            }

            public Point Location { get; }
            public Size Size { get; }
        }

        #region IPreviewWindow

        /// <summary>
        /// Video goes to the picture box, not to the panel.
        /// </summary>
        public IWin32Window VideoHWND => _pictureBox;

        public void Initialize(Models.MultiCaptureProvider captureProvider)
        {
            _captureProvider = captureProvider;
            RunOnUIThread(_pictureBox.Invalidate);
        }

        public Rectangle GetVideoRectangle()
        {
            // In the scroll panel's coordinates, not the screen's.
            return _pictureBox.Bounds;
        }

        #endregion

        #region IPreviewHost

        /// <summary>
        /// The window that owns the camera's own windows (QHY's GPS window, DirectShow's property
        /// pages and messages).
        /// </summary>
        public IWin32Window Window => this;

        #endregion

        #region IImageDisplay

        public void DisplayFrame(FrameReference frameToDisplay)
        {
            ((IImageDisplay)_pictureBox).DisplayFrame(frameToDisplay);
        }

        Point IImageDisplay.Location
        {
            get { return ((IImageDisplay)_pictureBox).Location; }
            set { ((IImageDisplay)_pictureBox).Location = value; }
        }

        Size IImageDisplay.Size
        {
            get { return ((IImageDisplay)_pictureBox).Size; }
            set { ((IImageDisplay)_pictureBox).Size = value; }
        }

        #endregion

        /// <summary>
        /// Lays the image out again (after docking or a resize) and repaints the reticule at its
        /// relative place.
        /// </summary>
        public void RelocateReticule()
        {
            UpdateVideoLayout();
            _pictureBox.Invalidate();
        }

        /// <summary>
        /// Zoom factor of the selected zoom item, or null for "Fit".
        /// </summary>
        private double? ZoomFactor
        {
            get
            {
                var text = _zooms.SelectedItem;
                // "Fit", or any text not ending in "%", gives null, and so does a percentage that
                // does not parse. For example, "150%" gives 1.5.
                if (string.IsNullOrEmpty(text) || !text.EndsWith("%"))
                    return null;
                return double.TryParse(text.TrimEnd('%'), System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var percent)
                    ? percent / 100.0
                    : (double?)null;
            }
        }

        private void UpdateVideoLayout()
        {
            var client = _scrollPanel.ClientSize;
            // Before the first frame the window's own size is used, so Fit fills the window.
            var frame = _frameSize.IsEmpty ? client : _frameSize;
            // With no usable size, e.g. a minimised window, the layout is left as it is.
            if (client.Width <= 0 || client.Height <= 0 || frame.Width <= 0 || frame.Height <= 0)
                return;
            var zoom = ZoomFactor;
            Rectangle rect;
            if (zoom == null)
            {
                // Fit: the largest size with the frame's aspect that fits, centred.
                var scale = Math.Min(client.Width * 1.0 / frame.Width, client.Height * 1.0 / frame.Height);
                var size = new Size((int)(frame.Width * scale), (int)(frame.Height * scale));
                rect = new Rectangle((client.Width - size.Width) / 2, (client.Height - size.Height) / 2, size.Width, size.Height);
            }
            else
            {
                // A zoom: the frame scaled, centred while smaller than the window, else scrolled.
                var size = new Size((int)(frame.Width * zoom.Value), (int)(frame.Height * zoom.Value));
                // AutoScrollPosition is negative once scrolled. Adding it moves the image with the
                // scroll bars, e.g. 200% of 1920 × 1080 is 3840 × 2160 with x = 0 + scroll X.
                rect = new Rectangle(Math.Max(0, (client.Width - size.Width) / 2) + _scrollPanel.AutoScrollPosition.X,
                    Math.Max(0, (client.Height - size.Height) / 2) + _scrollPanel.AutoScrollPosition.Y,
                    size.Width, size.Height);
            }
            // VideoRectChanged is raised only when the bounds actually change.
            if (_pictureBox.Bounds != rect)
            {
                _pictureBox.Bounds = rect;
                OnVideoRectChanged();
            }
        }

        private void OnVideoRectChanged()
        {
            // PointToScreen needs a window handle.
            if (!_pictureBox.IsHandleCreated)
                return;
            VideoRectChanged?.Invoke(this, new VideoRectChangedEventArgs(
                _pictureBox.PointToScreen(Point.Empty), _pictureBox.Size));
        }

        private void PictureBoxOnBeforeFrameDisplay(object sender, FrameDisplayEventArgs e)
        {
            // This may run off the UI thread; _frameSize is written only on the UI thread.
            var size = new Size(e.Frame.Info.Width, e.Frame.Info.Height);
            if (size != _frameSize)
            {
                RunOnUIThread(() =>
                {
                    _frameSize = size;
                    UpdateVideoLayout();
                });
            }
        }

        private void PictureBoxOnAfterPaint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            if (_pictureBox.Image == null)
            {
                // Nothing shown yet: say why.
                var text = _captureProvider == null || !_model.IsCameraSelected ? "No camera selected" : "Waiting for frames";
                TextRenderer.DrawText(g, text, Font, _pictureBox.ClientRectangle, Color.Gray,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            if (_model.Reticules.IsVisible)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                _model.Reticules.SelectedReticule?.Paint(g, _pictureBox.ClientSize);
            }
            if (_model.Transforms.AreaSelection)
            {
                // While dragging, the on-screen rectangle is drawn. Otherwise the stored frame
                // rectangle is mapped to the current layout, so it follows zoom and resize.
                var rect = _selectionStart != null ? _selectionScreenRect : FrameToWindow(_model.Transforms.SelectionRect);
                if (!rect.IsEmpty)
                {
                    using (var pen = new Pen(Color.Yellow) { DashStyle = DashStyle.Dash })
                        g.DrawRectangle(pen, rect);
                }
            }
        }

        private void PictureBoxOnMouseDown(object sender, MouseEventArgs e)
        {
            if (_model.Transforms.AreaSelection && e.Button == MouseButtons.Left)
            {
                _selectionStart = e.Location;
                _selectionScreenRect = new Rectangle(e.Location, Size.Empty);
            }
        }

        private void PictureBoxOnMouseMove(object sender, MouseEventArgs e)
        {
            if (_selectionStart != null)
            {
                var start = _selectionStart.Value;
                _selectionScreenRect = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y),
                    Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
                // Kept inside the visible image.
                _selectionScreenRect.Intersect(_pictureBox.ClientRectangle);
                _pictureBox.Invalidate();
                return;
            }
            var reticule = _model.Reticules.SelectedReticule;
            // Reticule dragging applies only when no selection is being drawn.
            if (_model.Reticules.IsVisible && reticule != null &&
                reticule.OnMouseMove(e, Point.Empty, _pictureBox.ClientSize))
            {
                _pictureBox.Invalidate();
            }
        }

        private void PictureBoxOnMouseUp(object sender, MouseEventArgs e)
        {
            if (_selectionStart == null)
                return;
            _selectionStart = null;
            var rect = WindowToFrame(_selectionScreenRect);
            // A click without a drag clears the selection.
            _model.Transforms.SelectionRect = rect.Width > 1 && rect.Height > 1 ? rect : Rectangle.Empty;
            _pictureBox.Invalidate();
        }

        /// <summary>
        /// Maps a rectangle on the shown image to frame pixels.
        /// </summary>
        private Rectangle WindowToFrame(Rectangle r)
        {
            if (_frameSize.IsEmpty || _pictureBox.Width == 0 || _pictureBox.Height == 0)
                return Rectangle.Empty;
            var sx = _frameSize.Width * 1.0 / _pictureBox.Width;
            var sy = _frameSize.Height * 1.0 / _pictureBox.Height;
            // Left and top round down, right and bottom round up, so every partly covered frame
            // pixel is included. E.g. sx = 1.5 maps a right edge of 11 to ceiling(16.5) = 17.
            var result = Rectangle.FromLTRB((int)(r.Left * sx), (int)(r.Top * sy), (int)Math.Ceiling(r.Right * sx), (int)Math.Ceiling(r.Bottom * sy));
            // Clipped to the frame.
            result.Intersect(new Rectangle(Point.Empty, _frameSize));
            return result;
        }

        private Rectangle FrameToWindow(Rectangle r)
        {
            if (r.IsEmpty || _frameSize.IsEmpty)
                return Rectangle.Empty;
            var sx = _pictureBox.Width * 1.0 / _frameSize.Width;
            var sy = _pictureBox.Height * 1.0 / _frameSize.Height;
            // The inverse of WindowToFrame, truncating every edge.
            return Rectangle.FromLTRB((int)(r.Left * sx), (int)(r.Top * sy), (int)(r.Right * sx), (int)(r.Bottom * sy));
        }

        private void RunOnUIThread(Action action)
        {
            // Before the handle exists, the action runs on the calling thread.
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }
    }
}
