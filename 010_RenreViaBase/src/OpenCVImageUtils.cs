using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public static class OpenCVImageUtils
    {
        /// <summary>
        /// Transforms a full clone of the bitmap, so the caller's bitmap is left unchanged. The
        /// caller owns the returned bitmap and must dispose it.
        /// </summary>
        public static Bitmap TransformCopy(Bitmap bm, Matrix transform)
        {
            var bm2 = bm.Clone(new Rectangle(0,0,bm.Width, bm.Height), bm.PixelFormat);
            bm2.Transform(transform);
            return bm2;
        }

        /// <summary>
        /// Blurs the frame in place (OpenCV Gaussian, sigma = amount).
        /// </summary>
        public static void GaussianBlur(ICapturedFrame frame, float amount)
        {
            frame.GaussianBlur(amount);
        }

        /// <summary>
        /// Warps the frame in place by the matrix; an identity matrix leaves it untouched.
        /// </summary>
        public static void Transform(ICapturedFrame frame, Matrix transform)
        {
            if (transform.IsIdentity)
                return;
            frame.Transform(transform);
        }

        /// <summary>
        /// Applies gamma to the frame in place.
        /// </summary>
        public static void ApplyGamma(ICapturedFrame frame, double gamma)
        {
            frame.ApplyGamma((float)gamma);
        }
    }
}
