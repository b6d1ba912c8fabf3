/*
 * Turns a raw 2x2 colour-mosaic frame of 32-bit pixels into coarse colour by giving each 2x2 block
 * a single colour. Rows are walked two at a time. Blue is taken from byte 0 of the top-left pixel,
 * green from byte 1 of the top-right pixel, and red from byte 2 of the bottom-right pixel. These
 * are written to the B, G and R bytes of all four pixels, and the fourth byte is left as it is.
 * Any pixel size other than 4 bytes throws.
 */
using RenreVia.Base.Interfaces;
using System;
using System.Drawing.Imaging;

namespace RenreVia.FrameTransforms
{
    internal class DebayerTransform : FrameTransformBase
    {
        public unsafe override void TransformFrame(RenreVia.Base.FrameInfo frameInfo, IntPtr pBuffer, int bufferLen, int width, int height, int bytesPerPixel, bool upsideDown)
        {
            if (bytesPerPixel != 4)
                throw new InvalidOperationException();

            // En-mass debayer of each 2x2 block - assumes input started at
            // an even offset, otherwise colours will be off.
            var stride = width * bytesPerPixel;
            for (int y = 0; y < height; y+=2)
            {
                // p1 and p2 are the block's top and bottom rows. Each step moves 8 bytes (two
                // pixels), so offsets 4 to 7 address the right-hand pixel.
                var p1 = (byte*)pBuffer + (y * stride);
                var p2 = (byte*)pBuffer + ((y+1) * stride);

                for (int x = 0; x < width; x+=2)
                {
                    byte g = p1[5];
                    byte r = p2[6];
                    byte b = p1[0];

                    //Write out the same colour for 4 pixels
                    p1[0] = p1[4] = p2[0] = p2[4] = b;
                    p1[1] = p1[5] = p2[1] = p2[5] = g;
                    p1[2] = p1[6] = p2[6] = p2[2] = r;

                    p2 += 8;
                    p1 += 8;
                }
            }
        }

        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            return pixelFormat == PixelFormat.Format32bppArgb;
        }

        #region Unused inputs
        public override void SetROIRect(System.Drawing.Rectangle value)
        { 
            // Not supported    
        }

        public override bool IsEndOfChainTransform => true;

        public override bool SupportsROI => false;

        public override bool AltersImage => true;

        public override bool RequiresROI => false;

        public override void SetActive(bool isActive)
        {
        }

        public override bool IsFocusScore => false;
        #endregion
    }
}
