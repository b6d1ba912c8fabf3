using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.ImageProcessing;

namespace RenreVia.FrameTransforms
{
	public class FocusScoreEventArgs : EventArgs
	{
		public double Value;
		public string Message;
	}
	
	internal class FocusScoreTransform : FocusScoreTransformBase
	{
		public override bool RequiresROI { get { return false; } }

		public override string TransformName
		{
			get { return "Contrast Detection Focus Score"; }
		}
		
		protected override FocusResult CalculateFocusParam(int width, int height, double[,] lum, double maxVal)
		{
            // Starting at 1 rather than 0 keeps val above zero for a flat frame, so the score
            // stays a small positive number instead of 0 divided by 0.
            double val = 1;
            double avl = 0;

            // Walk through the frame, summing the absolute differences between each pixel
            // and its four neighbours, and accumulating the square of that sum.

            // Compute contrast value for the given image. 
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    double pix = lum[x, y];

                    // Calculate the horizontal and vertical "rates-of-change",
                    double h1 = lum[x + 1, y];
                    double h2 = lum[x - 1, y];
                    double h3 = lum[x, y + 1];
                    double h4 = lum[x, y - 1];

                    // Summing the four absolute differences before squaring: a pixel of 10 between
                    // neighbours of 0 gives dx = 40 and adds 1600.
                    double dx = Math.Abs(h1 - pix) + Math.Abs(h2 - pix) + Math.Abs(h3 - pix) + Math.Abs(h4 - pix);

                    val += dx * dx;

                    // Also accumulate the average luminance...
                    avl += pix;
                }
            }

            // Divide by the average luminance calculated.
            avl = (avl / (width - 2)) / (height - 2);
            // Dividing by the square of the mean luminance makes the score independent of
            // exposure: doubling every pixel quadruples val and the squared mean alike, leaving
            // the ratio unchanged.
            val = val / avl / avl;

            // Normalize the value by dividing with the number of pixels in the image and
            // Multiply by 1000 just to bring it to a readable range.
            double f = 1000 * (val / (width * height));
            // A zero, NaN or infinite score, for example from an all-black frame after the black
            // level, is replaced by a tiny positive value, so listeners always get a finite
            // number.
            if (f == 0 || double.IsNaN(f) || double.IsInfinity(f))
                f = 1E-7;
			return new FocusResult { Score = f};
		}

		public override string GetHelpText()
		{
			return "Helps find focus by measuring the amount of contrast in the image.\r\nBetter focus usually gives higher contrast, so aim for a high value.\r\nHigh values give tall bars that are green coloured.\r\n\r\nThis is usually best for focusing on planets or surfaces. If your target\r\nis surrounded by a black area, turn up the black level to exclude this area\r\nfrom the calculation. Excluded areas will be shown striped.\r\n\r\nYou can use the area selection tool to calculate only for a subarea of the frame.";
		}


	}

	/// <summary>
	/// Base class for transforms that calculate a single focus measure and publish it via OnFocusScore.
	/// </summary>
	public abstract class FocusScoreTransformBase : IFrameTransform
	{

		/// <summary>
		/// Luminance calculation is generic - derived classes implement the focus measure calculation only.
		/// </summary>

		private Rectangle _rect;

		public virtual bool MinimumScoreIsBest => false;

		protected FocusScoreTransformBase()
		{
            BlackLevel = 0.1;
		}

		/// <summary>
		/// Whether or not the end of a stack - will always be true for FocusScore
		/// </summary>
		public bool IsEndOfChainTransform { get { return true; } }

		/// <summary>
		/// Whether or not the transform needs that ROI is passed in
		/// </summary>
		public abstract bool RequiresROI { get; }

		/// <summary>
		/// Whether or not the transform supports being passed a ROI
		/// </summary>
		public bool SupportsROI { get { return true; } }

		/// <summary>
		///Whether or not the transform alters the frame - this is not truly generic, maybe should just use IsEndOfChain instead
		/// </summary>
		public bool AltersImage { get { return true; } }

		public double BlackLevel { get; set; }

		/// <summary>
		/// Called when the image is transformed, so we can calculate the score
		/// </summary>
		public void TransformFrame(RawFrameInfo frameInfo, IntPtr pBuffer, int bufferLen, int width, int height, int bytesPerPixel, bool upsideDown)
		{
			int fullWidth = width;
			int xOffs = 0;
			int yOffs = 0;
			// An empty rectangle means the whole frame is scored.
			if (_rect != Rectangle.Empty)
			{
				xOffs = _rect.X;
				yOffs = _rect.Y;
				if (upsideDown)
					yOffs = height - (yOffs + _rect.Height);

				width = _rect.Width;
				height = _rect.Height;
			}
			// Stride is taken from the full frame width, so the selection must lie wholly inside
			// the frame or reads and stripe writes go past the rows.
			double[,] lum = bytesPerPixel <= 2 ? CalculateLuminanceMono(pBuffer, fullWidth, xOffs, yOffs, width, height, bytesPerPixel) : CalculateLuminanceRgb(pBuffer, fullWidth, xOffs, yOffs, width, height, bytesPerPixel);
			// Now pass the luminance or Y values to a derived class to calculate.
			double max = 255;
			// 2, 6 and 8 bytes per pixel are 16-bit samples; all other formats are treated as
			// 8-bit with 255 as the maximum.
			switch (bytesPerPixel)
			{
				case 2:
				case 6:
				case 8:
					max = 65535; break;
			}
			FocusResult r = CalculateFocusParam(width, height, lum, max);
			HandleFocusValue(r);
		}

		public event EventHandler<FocusScoreEventArgs> OnFocusScore;

		private void HandleFocusValue(FocusResult focusParam)
		{
			EventHandler <FocusScoreEventArgs> h = OnFocusScore;
			// The handler is copied to a local first so that a listener unsubscribing between the
			// check and the call cannot cause a null invocation.
			if(h != null)
				h(this, focusParam.Score != null ? new FocusScoreEventArgs{Value = focusParam.Score.Value} : new FocusScoreEventArgs {Message = focusParam.Message});
		}

		private unsafe double[,] CalculateLuminanceMono(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height, int bytesPerPixel)
		{
            double[,] luminance = new double[width, height];
            int stride = (pixelstride*bytesPerPixel);
			if (bytesPerPixel == 1)
			{
				// BlackLevel is a fraction of full scale: the default of 0.1 gives a cutoff of 25
				// for 8-bit data and 6553 for 16-bit data.
				int bl = (int) (BlackLevel*256);
                for (int y = 0; y < height; y++)
                {
                    // Excluded pixels are overwritten in the live buffer, which is why this
                    // transform reports that it alters the image.
                    byte* pixel = (byte*)pBuffer + (yoffs + y) * stride + xoffs * bytesPerPixel;

                    for (int x = 0; x < width; x++)
                    {
                        // perform the luminance calculation per pixel
                        luminance[x, y] = Math.Max(0, *pixel - bl);
                        if (luminance[x, y] <= 0)
                        {
                            *pixel = (byte)(((x + y) % 3 == 0) ? 0 : 128);
                        }

                        pixel++;
                    }
                }
                return luminance;
			}
			else if(bytesPerPixel == 2)
			{
				int bl = (int) (BlackLevel*65536);
				for (int y = 0; y < height; y++)
				{
					ushort* pixel = (ushort*)((byte*)pBuffer + (yoffs + y) * stride + xoffs * bytesPerPixel);

					for (int x = 0; x < width; x++)
					{
						// perform the luminance calculation per pixel
						luminance[x, y] = Math.Max(0, *pixel - bl);
						if (luminance[x, y] <= 0)
						{
							*pixel = (ushort)(((x + y) % 3 == 0) ? 0 : 32768);
						}

						pixel++;
					}
				}
				return luminance;
			}
			throw new ArgumentOutOfRangeException("bytesPerPixel");
		}

		private unsafe double[,] CalculateLuminanceRgb(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height, int bytesPerPixel)
		{
            int stride = (pixelstride*bytesPerPixel);
            double[,] luminance = new double[width, height];
			if (bytesPerPixel == 4 || bytesPerPixel == 3)
			{
				int bl = (int) (BlackLevel*256);
                for (int y = 0; y < height; y++)
				{
                    byte* pixel = (byte*)pBuffer + (yoffs + y) * stride + xoffs * bytesPerPixel; // 4 for argb

                    for (int x = 0; x < width; x++)
                    {
                        byte b = *pixel++;
                        byte g = *pixel++;
                        byte r = *pixel++;
                        if (bytesPerPixel == 4)
                            pixel++;

                        // perform the luminance calculation per pixel
                        luminance[x, y] = Math.Max(0, 0.2126 * r + 0.7152 * g + 0.0722 * b - bl);
                        if (luminance[x, y] <= 0)
                        {
                            *(pixel - 2) = (byte) (((x + y) % 3 == 0) ? 0 : 128);
                        }
                    }
                }
                return luminance;
			}
			else if (bytesPerPixel == 8 || bytesPerPixel == 6)
			{
				int bl = (int) (BlackLevel*65536);
                for (int y = 0; y < height; y++)
                {
                    ushort* pixel = (ushort*)((byte*)pBuffer + (yoffs + y) * stride + xoffs * bytesPerPixel); // 8 for argb

                    for (int x = 0; x < width; x++)
                    {
                        ushort b = *pixel++;
                        ushort g = *pixel++;
                        ushort r = *pixel++;
                        if (bytesPerPixel == 8)
                            pixel++;

                        // perform the luminance calculation per pixel
                        luminance[x, y] = Math.Max(0, 0.2126 * r + 0.7152 * g + 0.0722 * b - bl);
						if (luminance[x, y] <= 0)
						{
							*(pixel - 2) = (ushort)(((x + y) % 3 == 0) ? 0 : 32768);
						}
                    }
                }
                return luminance;
			}
			throw new ArgumentOutOfRangeException("bytesPerPixel");
		}

        protected abstract FocusResult CalculateFocusParam(int width, int height, double[,] lum, double maxVal);

		public bool SupportsPixelFormat(PixelFormat pixelFormat)
		{
			return pixelFormat == PixelFormat.Format24bppRgb || pixelFormat == PixelFormat.Format32bppRgb ||
			       pixelFormat == PixelFormat.Format8bppIndexed || pixelFormat == PixelFormat.Format16bppGrayScale ||
				   pixelFormat == PixelFormat.Format48bppRgb || pixelFormat == PixelFormat.Format32bppArgb ||
				   pixelFormat == PixelFormat.Format64bppArgb;
		}

		public void SetROIRect(Rectangle value)
		{
			_rect = value;
		}

		public abstract string TransformName { get; }

		public abstract string GetHelpText();

	}
}
