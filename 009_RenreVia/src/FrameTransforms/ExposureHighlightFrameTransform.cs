/*
 * Makes over-exposed areas of a frame, or of its region of interest, blink. Each call advances a
 * shared four-step counter, and marking happens on only two of every four frames. In 32-bit
 * frames, any pixel with a channel at or above 252 turns pure red. In 1- and 3-byte frames, each
 * byte at or above 252 is set to 0. Any other pixel size throws.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms
{
    internal class ExposureHighlightFrameTransform : FrameTransformBase
    {
        /// <summary>
        /// Threshold on a 0–255 channel value; values from 252 up count as over-exposed.
        /// </summary>
        private const int limit = 252;
        /// <summary>
        /// Cycle counter shared by both loops; after each increment it runs 1, 2, 3, 0.
        /// </summary>
        private int iFrameCount;

        private Rectangle _rect;

        /// <summary>
        /// Display name, readable without creating an instance.
        /// </summary>
        public static string TransformName => "Highlight Over Exposed";

        public ExposureHighlightFrameTransform()
        {
            iFrameCount = 0;
        }

        public override void TransformFrame(RenreVia.Base.FrameInfo frameInfo, IntPtr pBuffer, int bufferLen,
            int width, int height, int bytesPerPixel, bool upsideDown)
        {
            // The stride stays the full frame width. The region only narrows the loops, and it is
            // flipped vertically for bottom-up buffers.
            int pixelstride = width;
            int xoffs = 0, yoffs = 0;
            if (_rect != Rectangle.Empty)
            {
                xoffs = _rect.X;
                yoffs = _rect.Y;
                if (upsideDown) yoffs = height - (yoffs + _rect.Height);
                width = _rect.Width;
                height = _rect.Height;
            }

            switch (bytesPerPixel)
            {
                case 4:
                    TransformFrame4bpp(pBuffer, pixelstride, xoffs, yoffs, width, height, bytesPerPixel);
                    break;
                case 1:
                case 3:
                    TransformFrameNbpp(pBuffer, pixelstride, xoffs, yoffs, width, height, bytesPerPixel);
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private unsafe void TransformFrameNbpp(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height, int bytesPerPixel)
        {
            // After the increment, counts 1 and 0 return early and counts 2 and 3 mark, so marked
            // and unmarked frames alternate in runs of two.
            iFrameCount++;
            iFrameCount %= 4;

            // 0, 1, 2, 3, 0 -> first two on, next two off
            if (iFrameCount / 2 == 0)
                return;

            byte* pFrame = (byte*)pBuffer + (yoffs * pixelstride * bytesPerPixel) + (xoffs * bytesPerPixel);
            for (int y = 0; y < height; y++)
            {
                byte* pPix = pFrame;
                for (int x = 0; x < width * bytesPerPixel; x++)
                {
                    // Works per byte, so in 3-byte frames only the over-exposed channel is zeroed
                    // and the pixel changes tint rather than going fully black.
                    if (*pPix >= limit)
                    {
                        *pPix = 0;
                    }
                    pPix++;
                }
                pFrame += pixelstride * bytesPerPixel;
            }
        }

        private unsafe void TransformFrame4bpp(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height, int bytesPerPixel)
        {
            if (bytesPerPixel != 4)
                throw new InvalidOperationException();

            iFrameCount++;
            iFrameCount %= 4;

            // 0, 1, 2, 3, 0 -> first two on, next two off
            if (iFrameCount / 2 == 0)
                return;

            int* pFrame = (int*)pBuffer + (yoffs * pixelstride) + xoffs;
            for (int y = 0; y < height; y++)
            {
                int* pPix = pFrame;
                for (int x = 0; x < width; x++)
                {
                    // From lsb - BGR
                    uint argb = (uint) (*pPix);
                    byte b = (byte) (argb & 0xFF);
                    byte g = (byte) ((argb >> 8) & 0xFF);
                    byte r = (byte) ((argb >> 16) & 0xFF);

                    // One channel over the limit is enough to mark the pixel. 0x00ff0000 is pure
                    // red in this BGR layout, with the top byte cleared.
                    if (r >= limit || g >= limit || b >= limit)
                    {
                        *pPix = 0x00ff0000;
                    }
                    pPix++;
                }
                pFrame += pixelstride;
            }
        }

        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format32bppArgb:
                    return true;
                default:
                    return false;
            }
        }

        #region Not supported
        public override void SetROIRect(Rectangle value)
        {
            _rect = value;
        }

        public override bool IsEndOfChainTransform => true;

        public override bool SupportsROI => true;

        public override bool AltersImage => true;

        public override bool RequiresROI => false;

        public override void SetActive(bool isActive)
        {
        }

        public override bool IsFocusScore => false;
        #endregion
    }
}
