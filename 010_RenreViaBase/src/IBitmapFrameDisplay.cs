/*
 * A frame display that draws a bitmap at a given size and hands out a locked lease on its bitmap.
 */
using System.Drawing;
using System.Threading.Tasks;

namespace RenreVia.Base
{
    public interface IBitmapFrameDisplay : IFrameDisplay
    {

        Task<Bitmap> DisplayBitmap(Bitmap image, Size imageSize, bool useBilinear);

        LockedLease<Bitmap> GetBitmapLease();


        bool UseBilinear { get; }
        Size ImageSize { get; }

    }
}
