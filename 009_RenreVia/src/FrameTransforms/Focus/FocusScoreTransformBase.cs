/*
 * Base for end-of-chain transforms that turn each video frame into a focus score. TransformFrame
 * clips to the selected ROI when it fits inside the frame and builds a luminance grid with the
 * black level subtracted. It can optionally smooth that grid, then stripes pixels that fell to
 * zero directly in the frame buffer. The grid goes to the subclass's abstract CalculateFocusParam,
 * and the result is raised through OnFocusScore. The ROI rectangle is shared with SetROIRect under
 * a lock, and the camera's focus position is attached to results at most about once per second.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.ImageProcessing;
using RenreVia.Models;

namespace RenreVia.FrameTransforms.Focus
{
    public abstract class FocusScoreTransformBase : FrameTransformBase
    {
        private readonly Application _application;
        /// <summary>
        /// Guards _rect so that SetROIRect and GetRect, possibly on different threads, never see a
        /// half-written Rectangle.
        /// </summary>
        private readonly object _lock = new object();
        private Rectangle _rect;
        private IBestScoreDefinition _scoreDefinition;

        public event EventHandler<ActiveEventArgs> ActiveChanged;

        protected FocusScoreTransformBase(Application application)
        {
            _application = application;
            BlackLevel = 0.1;
        }

        public IBestScoreDefinition ScoreDefinition
        {
            // Created lazily on first read through the virtual factory, so a subclass override
            // decides whether low or high scores count as best.
            get
            {
                if (_scoreDefinition == null)
                    _scoreDefinition = CreateScoreDefinition();
                return _scoreDefinition;
            }
        }

        protected virtual IBestScoreDefinition CreateScoreDefinition()
        {
            return new MaximumScoreBest();
        }

        public override bool IsEndOfChainTransform { get { return true; } }
        public abstract override bool RequiresROI { get; }
        public abstract string TransformName { get; }
        public override bool SupportsROI { get { return true; } }
        public override bool AltersImage { get { return true; } }
        /// <summary>
        /// Resetting the timestamp to MinValue makes the next frame after activation query the
        /// camera focus position immediately instead of waiting out the one-second throttle.
        /// </summary>
        public override void SetActive(bool isActive)
        {
            _lastFocusCheck = DateTime.MinValue;
            var args = new ActiveEventArgs() {Active = isActive};
            var handlers = ActiveChanged;
            if (handlers != null)
                handlers(this, args);
        }

        /// <summary>
        /// Fraction of full scale subtracted from every pixel: the default 0.1 becomes
        /// (int)(0.1*256)=25 for 8-bit samples and (int)(0.1*65536)=6553 for 16-bit samples.
        /// </summary>
        public double BlackLevel { get; set; }

        public bool ApplyNoiseReduction { get; set; }

        public override void TransformFrame(FrameInfo frameInfo,
          IntPtr pBuffer, int bufferLen,
          int width, int height, int bytesPerPixel,
          bool upsideDown)
        {
            var fullWidth = width;

            // Allow the FocusTool to select a ROI. This can be, but doesn't necessarily need to be
            // the full width/height of the frame.
            int xoffs = 0, yoffs = 0;
            var rect = GetRect();
            // The ROI is used only if it is non-empty and lies wholly inside the frame; otherwise
            // the whole frame is measured with zero offsets.
            if (rect != Rectangle.Empty
              && rect.Left >= 0 && rect.Right <= width
              && rect.Top >= 0 && rect.Bottom <= height)
            {
                xoffs = rect.X; yoffs = rect.Y;
                if (upsideDown)
                {
                    // Bottom-up buffers store rows in reverse, so the offset is mirrored; for
                    // example, height 480, Y 100 and Height 50 give yoffs 330.
                    yoffs = height - (yoffs + rect.Height);
                }
                width = rect.Width;
                height = rect.Height;
            }

            // fullWidth is passed as the pixel stride, so each row is taken to be exactly
            // fullWidth*bytesPerPixel bytes long, with no padding.
            var focusParam = CalculateFocusParam(frameInfo, pBuffer, width, height, bytesPerPixel, fullWidth, xoffs, yoffs, bufferLen);

            // Runs after the focus calculation, which has already written black-area stripes into
            // the buffer, so markup draws over the shaded image.
            using (var bf = new BufferFrame(frameInfo, pBuffer, (uint)bufferLen).ToDisposableFrame())
                MarkupFrame(bf, new Rectangle(xoffs, yoffs, width, height));

            HandleFocusValue(focusParam);
        }

        private Rectangle GetRect()
        {
            lock (_lock)
            {
                return _rect;
            }
        }

        /// <summary>
        /// Hook for subclasses to draw on the frame; it receives the ROI in buffer coordinates,
        /// already flipped for bottom-up frames.
        /// </summary>
        protected virtual void MarkupFrame(ICapturedFrame bf, Rectangle roiRectangle)
        {

        }

        private static PixelFormat PixelFormatFromBytesPerPixel(int bytesPerPixel)
        {
            switch (bytesPerPixel)
            {
                case 1:
                    return PixelFormat.Format8bppIndexed;
                case 2:
                    return PixelFormat.Format16bppGrayScale;
                case 3:
                    return PixelFormat.Format24bppRgb;
                case 4:
                    return PixelFormat.Format32bppRgb;
                case 8:
                    return PixelFormat.Format64bppArgb;
                default:
                    throw new ArgumentException("bytesPerPixel");
            }
        }

        protected virtual FocusResult CalculateFocusParam(FrameInfo frameInfo,
          IntPtr pBuffer, int width, int height, int bytesPerPixel, int pixelStride, int xoffs, int yoffs, int bufferLen)
        {
            // The luminance path is chosen by bytes per pixel: 1 or 2 bytes are read as a single
            // gray sample, and wider pixels as B,G,R.
            var lum = (bytesPerPixel <= 2)
              ? CalculateLuminanceMono(pBuffer, pixelStride, xoffs, yoffs, width, height, bytesPerPixel)
              : CalculateLuminanceRgb(pBuffer, pixelStride, xoffs, yoffs, width, height, bytesPerPixel);

            // Full-scale value handed to the score calculation: 255 for 1, 3 or 4 bytes per pixel,
            // and 65535 for 2, 6 or 8.
            double maxVal = 255;
            switch (bytesPerPixel)
            {
                case 2:
                case 6:
                case 8:
                    maxVal = 65535;
                    break;
            }

            // Smoothing comes before shading, so the smoothed values decide which pixels count as
            // black and get striped.
            if (ApplyNoiseReduction)
                ReduceNoise(width, height, lum);
            // Shading is chosen by ColorPlanes rather than by bytes per pixel, and it must follow
            // the luminance read because it overwrites pixels in the buffer.
            if (frameInfo.ColorPlanes == 1)
                ShadeBlackAreaMono(pBuffer, pixelStride, xoffs, yoffs, width, height, bytesPerPixel, lum);
            else
                ShadeBlackAreaRgb(pBuffer, pixelStride, xoffs, yoffs, width, height, bytesPerPixel, lum);

            return CalculateFocusParam(width, height, lum, maxVal);
        }

        protected abstract FocusResult CalculateFocusParam(int width, int height,
          double[,] lum, double maxVal);

        /// <summary>
        /// Starts at construction time, so without a SetActive call the first focus-position lookup
        /// waits at least one second.
        /// </summary>
        private DateTime _lastFocusCheck = DateTime.UtcNow;

        private void HandleFocusValue(FocusResult focusParam)
        {
            // Throttles the camera control lookup to roughly once per second; a null application
            // or camera skips it entirely.
            if ((DateTime.UtcNow - _lastFocusCheck).TotalSeconds > 1 && _application?.SelectedCamera != null)
            {
                _lastFocusCheck = DateTime.UtcNow;
                // Update the focus position
                var focusPos = _application.SelectedCamera.Controls.Find(x => x.Id == Base.PropertyControls.CommonPropertyIDs.Focus);
                // Only a value that is boxed as an int is kept; a missing control or a value of
                // another type yields null.
                focusParam.FocusPosition = focusPos != null ? focusPos.Value as int? : null;
            }
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null invocation. A result with a score sends Value and
            // FocusValue; otherwise only its Message is sent.
            var handlers = OnFocusScore;
            if (handlers != null)
                handlers(this, focusParam.Score != null ? new FocusScoreEventArgs() { Value = focusParam.Score.Value, FocusValue = focusParam.FocusPosition } : new FocusScoreEventArgs() { Message = focusParam.Message });
        }

        private unsafe double[,] CalculateLuminanceMono(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height,
          int bytesPerPixel)
        {
            var lum = new double[width, height];
            // Row stride in bytes within the full frame; each ROI row starts at
            // (y+yoffs)*bytesPerRow plus xoffs*bytesPerPixel.
            int bytesPerRow = pixelstride * bytesPerPixel;
            if (bytesPerPixel == 1)
            {
                int blackLevel = (int)(BlackLevel * 256);
                for (var y = 0; y < height; y++)
                {
                    var ptr = (byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel);
                    for (var x = 0; x < width; x++)
                    {
                        // Samples at or below the black level clamp to 0; for example, byte 30
                        // minus level 25 gives 5, and byte 20 gives 0.
                        lum[x, y] = Math.Max(0, *(ptr++) - blackLevel);
                    }
                }
            }
            else if (bytesPerPixel == 2)
            {
                int blackLevel = (int)(BlackLevel * 65536);
                for (var y = 0; y < height; y++)
                {
                    // 16-bit samples are read as native-order ushorts, starting from the same byte
                    // offset arithmetic as the 8-bit case.
                    var ptr = (ushort*)((byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel));
                    for (var x = 0; x < width; x++)
                    {
                        lum[x, y] = Math.Max(0, *(ptr++) - blackLevel);
                    }
                }
            }
            else
                throw new ArgumentOutOfRangeException("bytesPerPixel");
            return lum;
        }

        private unsafe double[,] CalculateLuminanceRgb(IntPtr pBuffer,
          int pixelstride, int xoffs, int yoffs, int width, int height,
          int bytesPerPixel)
        {
            int bytesPerRow = pixelstride * bytesPerPixel;
            var lum = new double[width, height];

            // Three- and four-byte pixels are both read as B,G,R bytes; the fourth byte, if
            // present, is skipped.
            if (bytesPerPixel == 4 || bytesPerPixel == 3)
            {
                int blackLevel = (int)(BlackLevel * 256);

                for (var y = 0; y < height; y++)
                {
                    var ptr = (byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel);
                    for (var x = 0; x < width; x++)
                    {
                        var b = *(ptr++);
                        var g = *(ptr++);
                        var r = *(ptr++);
                        if (bytesPerPixel == 4)
                            ptr++;

                        // Rec. 709 luma weights combine the channels before the black level is
                        // subtracted; the result is clamped at zero.
                        lum[x, y] = Math.Max(0, 0.2126 * r + 0.7152 * g + 0.0722 * b - blackLevel);
                    }
                }
            }
            else if (bytesPerPixel == 8 || bytesPerPixel == 6)
            {
                // Six- and eight-byte pixels hold 16-bit B,G,R channels, plus a fourth channel
                // that is skipped when there are 8 bytes per pixel.
                int blackLevel = (int)(BlackLevel * 65536);

                for (var y = 0; y < height; y++)
                {
                    var ptr = (ushort*)((byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel));
                    for (var x = 0; x < width; x++)
                    {
                        var b = *(ptr++);
                        var g = *(ptr++);
                        var r = *(ptr++);
                        if (bytesPerPixel == 8)
                            ptr++;

                        lum[x, y] = Math.Max(0, 0.2126 * r + 0.7152 * g + 0.0722 * b - blackLevel);
                    }
                }
            }
            else
                throw new ArgumentOutOfRangeException("bytesPerPixel");
            return lum;
        }

        /// <summary>
        /// Marks excluded pixels in the frame so the user can see what the black level removes; x
        /// and y are relative to the ROI.
        /// </summary>
        private static unsafe void ShadeBlackAreaMono(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height,
          int bytesPerPixel, double[,] lum)
        {
            int bytesPerRow = pixelstride * bytesPerPixel;

            if (bytesPerPixel == 1)
            {
                for (var y = 0; y < height; y++)
                {
                    var ptr = (byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel);
                    for (var x = 0; x < width; x++)
                    {
                        if (lum[x, y] <= 0)
                        {
                            // Writing 0 on every pixel where (x+y)%3 is 0 and mid-gray elsewhere
                            // produces diagonal stripes three pixels apart.
                            lum[x, y] = 0;
                            *ptr = (byte)(((x + y) % 3) == 0 ? 0 : 128);
                        }
                        ptr++;
                    }
                }
            }
            else if (bytesPerPixel == 2)
            {
                for (var y = 0; y < height; y++)
                {
                    var ptr = (ushort*)((byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel));
                    for (var x = 0; x < width; x++)
                    {
                        if (lum[x, y] <= 0)
                        {
                            lum[x, y] = 0;
                            *ptr = (ushort)(((x + y) % 3) == 0 ? 0 : 0x8000);
                        }
                        ptr++;
                    }
                }
            }
            else
                throw new ArgumentOutOfRangeException("bytesPerPixel");
        }

        /// <summary>
        /// The colour variant changes a single channel per excluded pixel and leaves lum untouched.
        /// </summary>
        private static unsafe void ShadeBlackAreaRgb(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height,
          int bytesPerPixel, double[,] lum)
        {
            int bytesPerRow = pixelstride * bytesPerPixel;
            if (bytesPerPixel == 4 || bytesPerPixel == 3)
            {
                for (var y = 0; y < height; y++)
                {
                    var ptr = (byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel);
                    for (var x = 0; x < width; x++)
                    {
                        // The pointer is advanced first, so ptr-2 is two bytes before the next
                        // pixel: the second byte of a 3-byte pixel, or the third byte of a 4-byte
                        // pixel.
                        ptr += bytesPerPixel;
                        if (lum[x, y] <= 0)
                        {
                            *(ptr - 2) = (byte)(((x + y) % 3) == 0 ? 0 : 128);
                        }
                    }
                }
            }
            else if (bytesPerPixel == 8 || bytesPerPixel == 6)
            {
                for (var y = 0; y < height; y++)
                {
                    var ptr = (ushort*)((byte*)(void*)pBuffer + (y + yoffs) * bytesPerRow + (xoffs * bytesPerPixel));
                    for (var x = 0; x < width; x++)
                    {
                        // Advances by bytesPerPixel/2 ushorts (4 for 8 bytes, 3 for 6), so ptr-2
                        // is the third or second channel respectively.
                        ptr += bytesPerPixel / 2;
                        if (lum[x, y] <= 0)
                        {
                            *(ptr - 2) = (ushort)(((x + y) % 3) == 0 ? 0 : 0x8000);
                        }
                    }
                }
            }
            else
                throw new ArgumentOutOfRangeException("bytesPerPixel");
        }

        /// <summary>
        /// Lists the formats this transform accepts; the luminance code dispatches on bytes per
        /// pixel, so 32bpp RGB and ARGB take the same path.
        /// </summary>
        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format48bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format64bppArgb:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Takes the lock shared with GetRect, so a new ROI applies from the next whole frame read.
        /// </summary>
        public override void SetROIRect(Rectangle value)
        {
            lock (_lock)
            {
                _rect = value;
            }
        }

        /// <summary>
        /// Raised once per transformed frame, after any markup has been drawn.
        /// </summary>
        public event EventHandler<FocusScoreEventArgs> OnFocusScore;

        /// <summary>
        /// Attempt to remove noise from the image, to improve the focusing result
        /// </summary>
        protected static void ReduceNoise(int width, int height, double[,] lum)
        {
            // One scratch line sized for the longer dimension serves both passes, so each row or
            // column is filtered from unmodified neighbours before being copied back.
            var b = new double[Math.Max(width, height)];
            for (var row = 0; row < height; row++)
            {
                // End samples are copied unchanged; the interior gets a [1,2,1]/4 kernel, so for
                // example 0, 8, 4 makes the middle value 5.
                b[0] = lum[0, row];
                b[width - 1] = lum[width - 1, row];
                for (var col = 1; col < width - 1; col++)
                {
                    b[col] = 0.25 * (lum[col - 1, row]
                                 + 2 * lum[col, row] + lum[col + 1, row]);
                }

                for (var col = 0; col < width; col++)
                    lum[col, row] = b[col];
            }

            // The second pass repeats the same kernel down each column, giving a separable 3×3
            // smoothing over the whole grid.
            for (var col = 0; col < width; col++)
            {
                b[0] = lum[col, 0];
                b[height - 1] = lum[col, height - 1];
                for (var row = 1; row < height - 1; row++)
                {
                    b[row] = 0.25 * (lum[col, row - 1]
                                 + 2 * lum[col, row] + lum[col, row + 1]);
                }
                for (var row = 0; row < height; row++)
                    lum[col, row] = b[row];
            }
        }

        /// <summary>
        /// Text shown to the user describing how to use the particular score.
        /// </summary>
        public abstract string GetHelpText();
        public override bool IsFocusScore { get { return true; } }
        public FocusScoreModel FocusModel { get; set; }

    }
}
