/*
 * Adds up a fixed number of frames per channel byte and shows the sum, clamped to 255. Every call
 * adds the whole incoming frame into the work array, which holds one short per byte. SetupBuffers
 * runs first on each call: once _iFrameCount frames have been summed, TransferData clamps the sum
 * into result and clears work. The region of interest, or the whole frame, is then overwritten
 * from result, so the image shown is the last completed stack and changes once every _iFrameCount
 * frames. Until the first stack completes, frames pass through unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms
{
    // Stacks frames to increase the brightness of the preview and so reveal fainter detail
    class FrameStackTransform : FrameTransformBase
    {
        private readonly int _iFrameCount;
        private int _iFramesSeen;

        /// <summary>
        /// Last completed stack, one byte per channel. It is null until the first stack finishes,
        /// and again after a size change.
        /// </summary>
        private byte[] result;

        /// <summary>
        /// Running per-byte sum of the frames in the current stack.
        /// </summary>
        private short[] work;

        private Rectangle _rect;

        public FrameStackTransform(int iFrameCount)
        {
            _iFrameCount = iFrameCount;
        }

        unsafe public override void TransformFrame(FrameInfo frameInfo, IntPtr pBuffer, int bufferLen,
            int width, int height, int bytesPerPixel, bool upsideDown)
        {
            // The accumulation always covers the full frame, even when a region is set.
            int byteCount = width * height * bytesPerPixel;

            // This must run before the frame is added. On the call after the count is reached it
            // publishes the previous sum, and the current frame starts the next stack. With
            // _iFrameCount 3, calls 1–3 add their frames, and call 4 publishes their sum and
            // becomes the first frame of the next stack.
            SetupBuffers(byteCount);

            byte* pIn = (byte*)pBuffer;
            for (int i = 0; i < byteCount; i++)
            {
                work[i] += *pIn++;
            }

            if (result != null)
            {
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
                pIn = (byte*)pBuffer + (yoffs * pixelstride * bytesPerPixel) + (xoffs * bytesPerPixel);
                for (int y = 0; y < height; y++)
                {
                    byte* pOut = pIn;
                    // result is sized to the full frame, so its index uses the region's absolute
                    // position and the full stride.
                    int offs = ((y + yoffs) * pixelstride + xoffs) * bytesPerPixel;
                    for (int x = 0; x < width * bytesPerPixel; x++)
                    {
                        *pOut++ = result[offs + x];
                    }
                    pIn += pixelstride * bytesPerPixel;
                }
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

        private void SetupBuffers(int byteCount)
        {
            //If the width/height/channels do not match previous data we create buffers, or if this is the first frame
            if (work == null || work.Length != byteCount)
            {
                work = new short[byteCount];
            }

            // not unlikely to happen if camera reports a size change such as a filter
            if (result != null && result.Length != byteCount)
            {
                result = null;
            }

            if (_iFramesSeen == _iFrameCount)
            {
                //Once we have reached the requested frame count, this is the first frame output

                //Calc result, reset state and start next sum
                TransferData(byteCount);
                _iFramesSeen = 0;
            }

            _iFramesSeen++;
        }

        private void TransferData(int byteCount)
        {
            if (result == null || result.Length != byteCount)
            {
                result = new byte[byteCount];
            }

            for (int i = 0; i < byteCount; i++)
            {
                // Clamps each sum: three frames of 100 give 300 and show as 255, while three
                // frames of 50 show as 150.
                result[i] = (byte)Math.Min(255, (int)work[i]);
                work[i] = 0;
            }
        }

        public override bool IsFocusScore => false;
    }
}
