/*
 * Stretches the brightness of a frame, or only its region of interest, in place by passing each
 * channel byte through a 256-entry lookup curve. TransformFrame works out the region's offsets and
 * size, then picks a loop by bytes per pixel: a byte-wise loop for 1 and 3 bytes, or a packed-int
 * loop for 4. Any other size leaves the frame untouched. Each loop builds its curve from lastMax,
 * the brightest value seen in the previous frame, then stores this frame's brightest value for the
 * next call, so the curve adapts one frame behind.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms
{
    class BoostFrameTransform : FrameTransformBase
    {
        private readonly int _power;

        /// <summary>
        /// Brightest channel value of the previous frame, measured before mapping. It stays 255
        /// until the first frame has been processed, so that frame gets the curve with its full
        /// range.
        /// </summary>
        byte lastMax = 255;

        /// <summary>
        /// Region of interest in top-down coordinates; Rectangle.Empty means the whole frame.
        /// </summary>
        private Rectangle _rect;

        public BoostFrameTransform(int power)
        {
            _power = power;
        }

        public override void TransformFrame(FrameInfo frameInfo, IntPtr pBuffer, int bufferLen,
            int width, int height, int bytesPerPixel, bool upsideDown)
        {
            // The row stride in pixels stays the full frame width even when width is narrowed to
            // the region below.
            int pixelstride = width;
            int xoffs = 0, yoffs = 0;
            if (_rect != Rectangle.Empty)
            {
                xoffs = _rect.X;
                yoffs = _rect.Y;
                // Flips the region vertically for bottom-up buffers: for height 480 with Y 10 and
                // Height 100, yoffs becomes 370.
                if (upsideDown) yoffs = height - (yoffs + _rect.Height);
                width = _rect.Width;
                height = _rect.Height;
            }

            switch (bytesPerPixel)
            {
                case 1:
                case 3:
                    TransformXbpp(pBuffer, pixelstride, xoffs, yoffs, width, height, bytesPerPixel);
                    break;
                case 4:
                    Transform32bpp(pBuffer, pixelstride, xoffs, yoffs, width, height);
                    break;
                default:
                    return;
            }
        }

        private unsafe void TransformXbpp(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height, int bytesPerPixel)
        { 
            var lookup = BuildLookup();

            byte iMaxb = 0;

            // Points at the region's top-left byte. Every byte goes through the same lookup,
            // including the index values of 8-bit frames.
            byte* pFrame = (byte*)pBuffer + (yoffs * pixelstride * bytesPerPixel) + (xoffs * bytesPerPixel);

            for (int y = 0; y < height; y++)
            {
                byte* pPix = pFrame;
                for (int x = 0; x < width*bytesPerPixel; x++)
                {
                    byte b = *pPix;
                    // The maximum is taken from the raw value, before it is mapped.
                    if (b > iMaxb)
                        iMaxb = b;
                    b = lookup[b];
                    *pPix = b;
                    pPix++;
                }
                pFrame += pixelstride * bytesPerPixel;
            }

            lastMax = iMaxb;
        }

        private unsafe void Transform32bpp(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            var lookup = BuildLookup();

            byte iMaxb = 0;

            int* pFrame = (int*)pBuffer + (yoffs * pixelstride) + xoffs;
            for (int y = 0; y < height; y++)
            {
                int* pPix = pFrame;
                for (int x = 0; x < width; x++)
                {
                    // buffer looks like lsb BGR0 msb
                    uint argb = (uint) (*pPix);
                    byte b = (byte) (argb & 0xFF);
                    byte g = (byte) ((argb >> 8) & 0xFF);
                    byte r = (byte) ((argb >> 16) & 0xFF);

                    if (g > iMaxb)
                        iMaxb = g;
                    if (b > iMaxb)
                        iMaxb = b;
                    if (r > iMaxb)
                        iMaxb = r;

                    r = lookup[r];
                    g = lookup[g];
                    b = lookup[b];
                    // The packed value is rebuilt from the three mapped channels only, so the top
                    // byte of every processed pixel becomes zero.
                    argb = (uint) (((uint)r * 65536) + ((uint) g * 256) + (uint) b);

                    *pPix = (int) argb;
                    pPix++;
                }
                pFrame += pixelstride;
            }
            lastMax = iMaxb;
        }

        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            return (pixelFormat == PixelFormat.Format32bppArgb
                    || pixelFormat == PixelFormat.Format32bppRgb
                    || pixelFormat == PixelFormat.Format24bppRgb
                    || pixelFormat == PixelFormat.Format8bppIndexed);
        }


        public override void SetROIRect(Rectangle value)
        {
            _rect = value;
        }

        public override bool IsEndOfChainTransform => true;

        /// <summary>
        /// Builds the curve 255·(1 − ((M − i)/M)^power), where M is lastMax, and pins inputs at or
        /// above M to 255. For M 200, power 2 and i 100: factor is 40000/255 ≈ 156.86, dark is
        /// 10000/156.86 ≈ 63.75, truncated to 63, and the output is 192.
        /// </summary>
        byte[] BuildLookup()
        {
            double factor = Math.Pow(lastMax, _power)/255;
            var lookup = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // When lastMax is 0, every input takes this branch before factor is ever used.
                if (i >= lastMax)
                {
                    // max unchanged
                    lookup[i] = 255;
                    continue;
                }

                int dark = (int)(Math.Pow((lastMax - i), _power) / factor);
                dark = 255 - dark;
                // The clamp keeps the later cast to byte within 0 to 255.
                if (dark < 0)
                    dark = 0;
                if (dark > 255)
                    dark = 255;
                lookup[i] = (byte)dark;
            }
            return lookup;
        }

        #region Unused exports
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
