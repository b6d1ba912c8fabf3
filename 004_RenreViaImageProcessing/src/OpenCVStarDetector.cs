using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using RenreVia.Base;
using System.Runtime.InteropServices;

namespace RenreVia.ImageProcessing
{
	public class OpenCVStarDetector : StarDetectorBase
	{
		/// <summary>
		/// blurSigma of zero is passed to the native detector unchanged; its meaning there is up to
		/// that library.
		/// </summary>
		public OpenCVStarDetector(int minSize, int maxSize, int maxCount, float blurSigma = 0.0f)
		{
			MinSize = minSize;
			MaxSize = maxSize;
			MaxCount = maxCount;
			BlurSigma = blurSigma;
		}

		public override IStarDetector Clone()
		{
			// The threshold, gain and gamma settings are copied as well, so the clone detects with
			// the same settings.
			return new OpenCVStarDetector(MinSize, MaxSize, MaxCount, BlurSigma) { Threshold = Threshold, DigitalGain = DigitalGain, Gamma = Gamma };
		}

		/// <summary>
		/// Detect stars in an image
		/// </summary>
		public override IEnumerable<StarInfo> Detect(Bitmap image)
		{
			// The bitmap stays locked only while the native call reads its pixels and is unlocked
			// before the result string is read.
			var bd = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);
			var ptr = OpenCVFindStars(image.Width, image.Height, bd.Scan0, image.PixelFormat.GetPlanes(), image.PixelFormat.GetBitDepth(), MinSize, MaxSize, BlurSigma, Gamma, Threshold, DigitalGain);
			image.UnlockBits(bd);
			var data = Marshal.PtrToStringAnsi(ptr);

			// The native call returns one star per line; an empty or null result means no stars
			// were found.
			if(!string.IsNullOrEmpty(data))
			{
				// Index i is the star's position in the native output, counted before MaxCount
				// cuts the list.
				var stars = data
					                   .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
					                   .Select((line, i) => new StarInfo(line, i))
					                   .Take(MaxCount)
					                   .ToList();
				// Brightness and the Dodgy flag are only known after this, so ordering and
				// filtering must follow it.
				CalculateInfo(image, stars);
				return stars.OrderByDescending(x => x.Brightness)
					.Where(x => !x.Dodgy)
					.ToList();
			}
			return new StarInfo[0];
		}

		[DllImport("StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr OpenCVFindStars(int width, int height, IntPtr pData, int channels, int bitDepth, int minSize, int maxSize,
			float blurAmount, float gamma, float threshold, float digitalGain);

		#region Star info calc

		/// <summary>
		/// For each star, calculate the brightness and FWHM, by extracting each star image from the parent image
		/// </summary>
		private static void CalculateInfo(Bitmap image, List<StarInfo> stars)
		{
			foreach(var star in stars)
			{
				CalculateInfo(image, star);
			}
		}

		private static void CalculateInfo(Bitmap image, StarInfo star)
		{
			// Extract just enough of the star image to get the relevant metrics
			var pixels = image.PixelFormat.GetBitDepth() == 8 ? ExtractImage(image, star.BoundingBox) : ExtractImage16bpp(image, star.BoundingBox);

			// This is set when we fail to get a set of values for the star
			if (pixels == null)
			{
				// Build a very dodgy star info record that will be filtered out for QC reasons later
				star.Dodgy = true;
				return;
			}

			var max = pixels.Cast<float>().Max();
			var min = pixels.Cast<float>().Min();

			// Target FWHM is half-way between peak and background level (this might be a bit too high?)
			var fwhmTarget = (max - min) / 2f + min;

			// Calculate radius of a circle that covers at least half the area of the star
			var fwhm = Math.Sqrt(pixels.Cast<float>().Count(x => x > fwhmTarget) * 4 / Math.PI);

			// A peak of 0.99 or more is taken as saturated, where this width is not meaningful, so
			// NaN is stored.
			star.FWHM = max >= 0.99 ? float.NaN : (float)fwhm;
			star.Brightness = pixels.Cast<float>().Where(x => x > fwhmTarget).Sum(x => x);
			star.Max = max;

			int w = pixels.GetLength(0);
			int h = pixels.GetLength(1);

			// Sums the box into a 3x3 grid of cells; index is row*3+column, so 4 is the centre
			// cell.
			float[] avgIntensityInSubframe = new float[9];
			int[] subframeCount = new int[9];
			for(int y = 0; y < h; y++)
			{
				int bigY = 1; // Middle third
				if(y < h / 3) bigY = 0; // Top third
				if(y > 2 * h / 3) bigY = 2; // bottom third

				for(int x = 0; x < w; x++)
				{
					int bigX = 1; // Middle third
					if(x < w / 3) bigX = 0; // Left third
					if(x > 2 * w / 3) bigX = 2; // Right third

					int i = bigY * 3 + bigX;
					subframeCount[i]++;
					avgIntensityInSubframe[i] += pixels[x, y];
				}
			}

			for(int i = 0; i < 9; i++)
			{
				// A box narrower or shorter than 3 pixels can leave a cell empty, giving 0/0 = NaN
				// there.
				avgIntensityInSubframe[i] /= subframeCount[i];
			}

			var max2x2subframe = avgIntensityInSubframe.Max();
			var centralSubframeAverage = avgIntensityInSubframe[1 * 3 + 1];

			// Using the division of the image into a 3x3 arrangement of sub-images:
			// If the maximum average for any of the outer ring is greater than the average for the central region
			// then the star cannot be centrally positioned.
			// Nothing is said in this function about the quality of the star - just the check for these "dodgy" images, which are
			// gradient images.
			if(max2x2subframe > centralSubframeAverage)
			{
				star.Dodgy = true;
			}
		}

		/// <summary>
		/// Calculate FWHM around the star
		/// </summary>
		private static float CalculateFWHM(float[,] values, float fwhmTarget, float max)
		{
			// Just count the pixels above threshold and calculate a radius from that
			var fwhm = Math.Sqrt(values.Cast<float>().Count(x => x > fwhmTarget) * 4 / Math.PI);

			// 1f indicates we saturated and the algo falls apart, so just return a default that will be replace by average value
			return max >= 0.95 ? float.NaN : (float)fwhm;
		}

		/// <summary>
		/// Extract an image from a larger image (and put in a float array) with it's star image
		/// Top left is 0,0 - n.b. no null checks
		/// </summary>
		static float[,] ExtractImage16bpp(Bitmap srcImage, Rectangle r)
		{
			// The star box is clipped to the image; right and bottom are inclusive, so the array
			// is one wider than the span.
			var top = Math.Max(0, r.Top);
			var left = Math.Max(0, r.Left);
			var bottom = Math.Min(r.Bottom, srcImage.Height - 1);
			var right = Math.Min(r.Right, srcImage.Width - 1);
			// Returning null makes the caller mark the star Dodgy rather than measure it.
			if (right < left || bottom < top)
			{
				return null;
			}

			var newImage = new float[right - left + 1, bottom - top + 1];
			// The whole bitmap is locked, so the caller must not already hold a lock on it.
			var bd = srcImage.LockBits(new Rectangle(0, 0, srcImage.Width, srcImage.Height), ImageLockMode.ReadOnly, srcImage.PixelFormat);

			for (int y = top; y <= bottom; y++)
			{
				for (int x = left; x <= right; x++)
				{
					float pixel = GetPixel(bd, x, y);
					newImage[x - left, y - top] = pixel;
				}
			}

			srcImage.UnlockBits(bd);

			return newImage;
		}

		private static unsafe float GetPixel(BitmapData bd, int x, int y)
		{
			// Address of the first 16-bit channel of the pixel; the format decides how many
			// channels follow.
			ushort* p = (ushort*)(void*)(bd.Scan0 + y * bd.Stride + x * bd.PixelFormat.GetBytesPerPixel());
			switch (bd.PixelFormat)
			{
				case PixelFormat.Format16bppGrayScale:
					return *p/65535f;
				case PixelFormat.Format48bppRgb:
				case PixelFormat.Format64bppArgb:
					ushort b = *p++;
					ushort g = *p++;
					ushort r = *p;
					// Average of three 16-bit channels scaled to 0..1, since 196605 is 3 times
					// 65535.
					return (b + g + r) / 196605f;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Extract an image from a larger image (and put in a float array) with it's star image
		/// Top left is 0,0 - n.b. no null checks
		/// </summary>
		static float[,] ExtractImage(Bitmap image, Rectangle r)
		{
			var top = Math.Max(0, r.Top);
			var left = Math.Max(0, r.Left);
			var bottom = Math.Min(r.Bottom, image.Height - 1);
			var right = Math.Min(r.Right, image.Width - 1);
			var width = right - left + 1;
			var height = bottom - top + 1;
			// Returning null makes the caller mark the star Dodgy rather than measure it.
			if (width <= 0 || height <= 0)
			{
				// Can happen with centroid estimation sometimes.
				return null;
			}
			var newImage = new float[width, height];
			for (int y = top; y <= bottom; y++)
			{
				for (int x = left; x <= right; x++)
				{
					// Bitmap.GetPixel is called per pixel, which is slow but only covers the
					// star's box.
					newImage[x - left, y - top] = image.GetPixel(x, y).GetBrightness();
				}
			}

			return newImage;
		}
		#endregion
	}
}
