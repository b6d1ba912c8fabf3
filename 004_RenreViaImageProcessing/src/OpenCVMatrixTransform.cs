/*
 * Wraps three native routines exported by StarDetector.dll: an affine transform, a Gaussian blur
 * and a gamma adjustment. Each has an overload for a Bitmap and one for a captured frame buffer.
 * The Bitmap overloads lock the whole image for read/write and pass its Scan0 pointer, plane count
 * and bit depth, then unlock it. The frame overloads pass the frame's own buffer and info
 * directly. Each native call returns a pointer to an ANSI error string, and a non-empty string is
 * thrown as an Exception. The methods change the given pixels, except TransformCopy, which works
 * on a clone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Utilities;

namespace RenreVia.ImageProcessing
{
	public class OpenCVMatrixTransform
	{
		/// <summary>
		/// The Cdecl convention must match the native export. matrixElements receives
		/// Matrix.Elements, the six floats of a 2x3 affine matrix.
		/// </summary>
		[DllImport("StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr OpenCVTransform(int width, int height, IntPtr pData, int channels, int bitdepth, bool signed, float[] matrixElements);

        [DllImport("StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr OpenCVGaussianBlur(int width, int height, IntPtr pData, int channels, int bitdepth, float amount);

		[DllImport("StarDetector.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr OpenCVGamma(int width, int height, IntPtr pData, int channels, int bitdepth, float gamma);

		public static void TransformBitmap(Bitmap bm, System.Drawing.Drawing2D.Matrix transform)
		{
			var bd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
			_ = new float[6];
			// UnlockBits runs before the error string is checked, so on a native error message the
			// bitmap is unlocked before the Exception is thrown. signed is always false on this
			// path.
			var error = OpenCVTransform(bm.Width, bm.Height, bd.Scan0, bm.PixelFormat.GetPlanes(), bm.PixelFormat.GetBitDepth(), false, transform.Elements);
			bm.UnlockBits(bd);
			var s = Marshal.PtrToStringAnsi(error);
			if(!string.IsNullOrEmpty(s)) throw new Exception(s);
		}

		/// <summary>
		/// Apply the given transform matrix to the given data buffer
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="transform"></param>
		/// <param name="signed">Set this true if using transform to track planetary rotation, as in this case we don't want to cut off data at zero</param>
		public static void Transform(ICapturedFrame frame, System.Drawing.Drawing2D.Matrix transform, bool signed = false)
		{
			// No lock is taken: frame.Buffer goes to native code as-is. It must stay valid and
			// match the Width, Height, ColorPlanes and BitDepth passed alongside it for the whole
			// call.
			var errorPtr = OpenCVTransform(frame.Info.Width, frame.Info.Height, frame.Buffer, frame.Info.ColorPlanes, frame.Info.BitDepth,
				signed, transform.Elements);
			var s = Marshal.PtrToStringAnsi(errorPtr);
			if (!string.IsNullOrEmpty(s)) throw new Exception(s);
		}

		/// <summary>
		/// Take a copy of the given bitmap and apply the given transform
		/// </summary>
		/// <returns>The copy of the bitmap with the transform applied</returns>
		public static Bitmap TransformCopy(Bitmap bm, System.Drawing.Drawing2D.Matrix transform)
		{
			// Clone copies the full rectangle in the same pixel format, so the source bitmap is
			// left unchanged and only the copy is transformed.
			var ret = bm.Clone(new Rectangle(0, 0, bm.Width, bm.Height), bm.PixelFormat);
			TransformBitmap(ret, transform);
			return ret;
		}

        public static void GaussianBlur(Bitmap bm, float amount)
        {
			var bd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
			var error = OpenCVGaussianBlur(bm.Width, bm.Height, bd.Scan0, bm.PixelFormat.GetPlanes(), bm.PixelFormat.GetBitDepth(), amount);
			bm.UnlockBits(bd);
			var s = Marshal.PtrToStringAnsi(error);
			if (!string.IsNullOrEmpty(s)) throw new Exception(s);
		}
		public static void GaussianBlur(ICapturedFrame frame, float amount)
		{
			var ptr = OpenCVGaussianBlur(frame.Info.Width, frame.Info.Height, frame.Buffer, frame.Info.ColorPlanes, frame.Info.BitDepth, amount);

			var s = Marshal.PtrToStringAnsi(ptr);
			// Unlike the other overloads, this one appends the blur amount to the native message
			// to help diagnose the failing call.
			if(!string.IsNullOrEmpty(s)) throw new Exception(s + string.Format("with blur={0}", amount));
		}

		public static void ApplyGamma(Bitmap bm, double gamma)
		{
			var s = Marshal.PtrToStringAnsi(ApplyGammaImpl(bm, gamma));
			if(!string.IsNullOrEmpty(s)) throw new Exception(s);
		}

		/// <summary>
		/// Returns the raw error pointer so that ApplyGamma can marshal it and throw. If the call
		/// raises a managed exception, the size, plane count, bit depth, stride and gamma are
		/// traced before the exception is rethrown.
		/// </summary>
		private static IntPtr ApplyGammaImpl(Bitmap bm, double gamma)
		{
			var bd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
			try
			{
				// gamma is narrowed from double to float to match the native signature.
				var error = OpenCVGamma(bm.Width, bm.Height, bd.Scan0, bm.PixelFormat.GetPlanes(), bm.PixelFormat.GetBitDepth(), (float)gamma);
				bm.UnlockBits(bd);
				return error;
			}
			catch(Exception e)
			{
				Tracer.TraceException(
					$"Failure in OpenCVApplyGamma - {bm.Width}x{bm.Height}, {bm.PixelFormat.GetPlanes()}, {bm.PixelFormat.GetBitDepth()}, {bd.Stride}, {gamma}",
					e);

				throw;
			}
		}

		/// <summary>
		/// Mirrors the Bitmap overload on the frame buffer, without a lock and without tracing
		/// failures.
		/// </summary>
		public static void ApplyGamma(ICapturedFrame frame, double gamma)
		{
			var ptr = OpenCVGamma(frame.Info.Width, frame.Info.Height, frame.Buffer, frame.Info.ColorPlanes, frame.Info.BitDepth,
				(float)gamma);
			var s = Marshal.PtrToStringAnsi(ptr);
			if (!string.IsNullOrEmpty(s)) throw new Exception(s);
		}
	}
}
