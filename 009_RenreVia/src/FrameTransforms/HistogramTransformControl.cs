/*
 * Builds per-plane histograms of each frame, or of a selected rectangle, and paints them as
 * log-scaled curves. TransformFrame counts on the caller's thread into a fresh array and swaps it
 * in under a lock. It then queues a repaint on the UI thread, where OnPaint reads the latest
 * array. The image itself is never written.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms
{
    /// <summary>
    /// Histogram panel and the transform that feeds it: each frame (or the selected area) is
    /// counted into 256 levels per colour plane and drawn, log-scaled, without changing the image.
    /// </summary>
    public class HistogramTransformControl : UserControl, IFrameTransform, IFrameTransformCapabilities
    {
        /// <summary>
        /// Guards only the swap and read of _counts, so the count arrays are built without holding
        /// it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Starts empty, so OnPaint draws nothing until the first frame arrives.
        /// </summary>
        private int[][] _counts = new int[0][];
        private Rectangle _rect;

        public static string TransformName => "Histogram";

        public HistogramTransformControl()
        {
            DoubleBuffered = true;
            Height = 120;
            BackColor = Color.Black;
            Text = TransformName;
        }

        /// <summary>
        /// The latest counts, one array of 256 levels per colour plane (blue, green, red order).
        /// </summary>
        public int[][] Counts
        {
            get { lock (_lock) return _counts; }
        }

        public bool TransformFrame(ICapturedFrame frame)
        {
            var counts = Count(frame);
            lock (_lock)
                _counts = counts;
            // BeginInvoke needs a window handle, so frames that arrive before the control exists
            // update the counts without a repaint.
            if (IsHandleCreated)
                BeginInvoke(new Action(Invalidate));
            return true;
        }

        private unsafe int[][] Count(ICapturedFrame frame)
        {
            var info = frame.Info;
            // At most three planes are counted, so a fourth sample such as alpha is skipped.
            var planes = Math.Min(info.ColorPlanes, 3);
            var bytesPerSample = info.BytesPerPixel / info.ColorPlanes;
            // 16-bit samples are counted by their top 8 effective bits.
            var shift = bytesPerSample == 2 ? Math.Max(0, info.EffectiveBitDepth - 8) : 0;
            // An empty rectangle means the whole frame; otherwise it is clipped to the frame, and
            // a rectangle with no overlap counts nothing.
            var area = _rect == Rectangle.Empty ? new Rectangle(0, 0, info.Width, info.Height)
                : Rectangle.Intersect(_rect, new Rectangle(0, 0, info.Width, info.Height));
            var counts = new int[planes][];
            for (var p = 0; p < planes; p++)
                counts[p] = new int[256];
            using (frame.GetBufferLease())
            {
                var buffer = (byte*)frame.Buffer;
                // Assumes rows are packed with no padding between them.
                var stride = info.Width * info.BytesPerPixel;
                for (var y = area.Top; y < area.Bottom; y++)
                {
                    var row = buffer + y * stride;
                    for (var x = area.Left; x < area.Right; x++)
                    {
                        var pixel = row + x * info.BytesPerPixel;
                        for (var p = 0; p < planes; p++)
                        {
                            int value = bytesPerSample == 2 ? ((ushort*)pixel)[p] >> shift : pixel[p];
                            // The clamp keeps samples above the effective bit depth inside the 256
                            // levels.
                            counts[p][Math.Min(255, value)]++;
                        }
                    }
                }
            }
            return counts;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var counts = Counts;
            if (counts.Length == 0)
                return;
            var colours = counts.Length == 1 ? new[] { Color.White } : new[] { Color.Blue, Color.Lime, Color.Red };
            // Starting at 1 keeps scale above zero when every count is zero.
            var max = 1.0;
            foreach (var plane in counts)
                foreach (var c in plane)
                    max = Math.Max(max, c);
            // Example: with a peak count of 999, scale is ln 1000, so a 999 count plots at the top
            // (y 0) and a zero count at Height-1.
            var scale = Math.Log(max + 1);
            for (var p = 0; p < counts.Length; p++)
            {
                var points = new PointF[256];
                for (var i = 0; i < 256; i++)
                    points[i] = new PointF(i * (Width - 1) / 255f,
                        (float)(Height - 1 - (Height - 1) * Math.Log(counts[p][i] + 1) / scale));
                using (var pen = new Pen(colours[p]))
                    e.Graphics.DrawLines(pen, points);
            }
        }

        public bool SetROIRect(Rectangle value)
        {
            _rect = value;
            // The rectangle is always accepted.
            return true;
        }

        public bool SupportsROI => true;
        public bool RequiresROI => false;

        public void SetActive(bool isActive)
        {
        }

        public bool WantsFrame => true;
        public UserControl GetControl() => this;
        public string Status => null;
        public IFrameTransformCapabilities Capabilities => this;

        public bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format48bppRgb:
                case PixelFormat.Format64bppArgb:
                    return true;
                default:
                    return false;
            }
        }

        public bool AltersImage => false;
        /// <summary>
        /// Raw frames are accepted, so counts reflect sensor values before any display processing.
        /// </summary>
        public bool AcceptsRawFrame() => true;
        public bool RequiresLiveMode => false;
        string IFrameTransformCapabilities.Name => TransformName;
    }
}
