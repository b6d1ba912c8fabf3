using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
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
    }
}
