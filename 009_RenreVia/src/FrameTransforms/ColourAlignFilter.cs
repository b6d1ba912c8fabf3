/*
 * Shifts the red and blue channels of a 24- or 32-bit frame by whole-pixel X and Y offsets while
 * green stays in place. TransformFrame first copies the whole frame into a pooled scratch buffer,
 * so every output pixel is read from unmodified data, then rewrites the frame in place pixel by
 * pixel. EnsureBuffer keeps one scratch buffer sized to the last frame length. Dispose, the
 * finalizer and SetActive(false) release that buffer, and the next frame allocates it again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Memory;

namespace RenreVia.FrameTransforms
{
    /// <summary>
    /// Applies an X and Y offset to the red or blue channel to shift it relative to other channels
    /// </summary>
    internal class ColourAlignFilter : FrameTransformBase, IDisposable
    {
        /// <summary>
        /// Offsets are counted in pixels; positive values move the channel right or down.
        /// </summary>
        public int RedXOffset { get; set; }
        public int RedYOffset { get; set; }
        public int BlueXOffset { get; set; }
        public int BlueYOffset { get; set; }

        int _allocLen;

        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        private IBufferAccessLease _copyBuffer;

        public void Dispose()
        {
            _copyBuffer?.Dispose();
            _copyBuffer = null;
            _allocLen = 0;
            GC.SuppressFinalize(this);
        }

        unsafe public override void TransformFrame(FrameInfo frameInfo, IntPtr pBuffer, int bufferLen,
            int width, int height, int bytesPerPixel, bool upsideDown)
        {
            EnsureBuffer(bufferLen);
            // Copy our buffer into the copy buffer
            Buffer.MemoryCopy((void*)pBuffer, (void*)_copyBuffer.Buffer, bufferLen, bufferLen);

            // These are signed pixel distances into the copy: output pixel i takes red from copy
            // pixel i + redByteOffset. For width 640, RedYOffset 1 and RedXOffset 2 this is −642,
            // so red is read from one row up and two pixels left. The frame is treated as one flat
            // run, so a horizontal shift carries across row ends.
            int redByteOffset = -width * RedYOffset + -RedXOffset;
            int blueByteOffset = -width * BlueYOffset + -BlueXOffset;

            // Skips leading pixels whose source would fall before the start of the copy; in the
            // example above, index starts at 642.
            int index = 0;
            if (redByteOffset < 0) index = -redByteOffset;
            if (blueByteOffset < 0) index = Math.Max(index, -blueByteOffset);

            // Stops early by the largest positive offset so reads stay inside the copy. Pixels
            // outside index to processLen keep their original values.
            int endIndex = 0;
            if (redByteOffset > 0) endIndex = redByteOffset;
            if (blueByteOffset > 0) endIndex = Math.Max(endIndex, blueByteOffset);

            int processLen = width * height - endIndex;

            byte* pOut = (byte*)pBuffer;
            pOut += index * bytesPerPixel;
            byte* pSrc = (byte*)_copyBuffer.Buffer;
            pSrc += index * bytesPerPixel;
            // Converts to byte distances only now, after the pixel counts have set index and the
            // end.
            redByteOffset *= bytesPerPixel;
            blueByteOffset *= bytesPerPixel;

            for (int i = index; i < processLen; i++)
            {
                // From the low byte each pixel is B, G, R, then A, so byte 0 is blue and byte 2 is
                // red.
                pOut[0] = pSrc[blueByteOffset];
                pOut[1] = pSrc[1];
                pOut[2] = pSrc[redByteOffset + 2];

                if (bytesPerPixel == 4)
                    pOut[3] = pSrc[3];

                pSrc += bytesPerPixel;
                pOut += bytesPerPixel;
            }
        }

        /// <summary>
        /// Holds the copy buffer's access lease and frees the buffer with it.
        /// </summary>
        private sealed class PooledCopy : IBufferAccessLease
        {
            private readonly IMemoryBuffer _memory;
            private readonly IBufferAccessLease _lease;

            /// <summary>
            /// Takes the lease at construction. Dispose releases the lease before disposing the
            /// memory it refers to.
            /// </summary>
            public PooledCopy(IMemoryBuffer memory)
            {
                _memory = memory;
                _lease = memory.GetAccessLease();
            }

            public IntPtr Buffer => _lease.Buffer;

            public void Dispose()
            {
                _lease.Dispose();
                _memory.Dispose();
            }
        }

        public override bool SupportsPixelFormat(PixelFormat pixelFormat)
        {
            return pixelFormat == PixelFormat.Format32bppArgb
                   || pixelFormat == PixelFormat.Format24bppRgb
                   || pixelFormat == PixelFormat.Format32bppRgb;
        }

        /// <summary>
        /// ROI not supported
        /// </summary>
        /// <param name="value"></param>
        public override void SetROIRect(System.Drawing.Rectangle value)
        {
            // not supported
        }

        public override bool IsEndOfChainTransform => false;

        private void EnsureBuffer(int bufferLen)
        {
            // Reallocates only when the frame length changes; an _allocLen reset to 0 forces a new
            // buffer.
            if (bufferLen == _allocLen)
                return;

            // Clear old buffers
            _copyBuffer?.Dispose();

            _copyBuffer = new PooledCopy(BufferPool.Get(bufferLen));
            _allocLen = bufferLen;
        }

        ~ColourAlignFilter()
        {
            _copyBuffer?.Dispose();
        }

        #region Unsupported and unused methods
        public override bool SupportsROI => false;

        public override bool AltersImage => true;

        public override bool RequiresROI => false;

        public override void SetActive(bool isActive)
        {
            // Deactivating frees the scratch buffer and zeroes its length, so the next
            // TransformFrame allocates a new one.
            if (!isActive)
            {
                _copyBuffer?.Dispose();
                _copyBuffer = null;
                _allocLen = 0;
            }
        }

        public override bool IsFocusScore => false;
        #endregion
    }
}
