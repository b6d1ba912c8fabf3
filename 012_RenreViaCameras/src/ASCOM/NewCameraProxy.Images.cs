/*
 * Converts the int arrays ASCOM returns into the frame's element type and copies them into a
 * BufferFrame. The Shorten overloads, one per array rank, pick byte or ushort from _bytesPerPixel
 * and pass the pinned source and its element count to ShortenIntToByte or ShortenIntToUshort,
 * keeping the array's shape. WriteImage2D and WriteImage3D then pin the result, take a buffer
 * lease from the frame and copy no more than its BufferSize. ElementSize links the two steps by
 * recovering the element width from the array's type.
 */
using System;
using System.Runtime.InteropServices;
using RenreVia.Base;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// The image half of NewCameraProxy: ASCOM's ImageArray holds ints whatever the sensor's depth,
    /// so they are cut to the frame's bytes per pixel (1 or 2) and copied into the frame, rows
    /// first; colour planes (R, G, B in ASCOM) are stored B, G, R as the frames keep them.
    /// </summary>
    partial class NewCameraProxy
    {
        private unsafe Array Shorten(int[] array)
        {
            var count = array.Length;
            // Pinning the array gives a pointer to its first element, and count is its full
            // length.
            fixed (int* src = array)
            {
                switch (_bytesPerPixel)
                {
                    case 1:
                        var bytes = new byte[count];
                        fixed (byte* dst = bytes) ShortenIntToByte(dst, src, count);
                        return bytes;
                    case 2:
                        var shorts = new ushort[count];
                        fixed (ushort* dst = shorts) ShortenIntToUshort(dst, src, count);
                        return shorts;
                    // Any other width returns the original ints unchanged, so later steps treat
                    // them as 4 bytes each.
                    default:
                        return array;
                }
            }
        }

        private unsafe Array Shorten(int[,] array)
        {
            var count = array.Length;
            // For a multi-dimensional array, fixed points at the first element and Length counts
            // every element, so the helper walks the whole array as one flat run in row order.
            fixed (int* src = array)
            {
                switch (_bytesPerPixel)
                {
                    case 1:
                        // The result keeps the source's dimensions, so GetLength and ElementSize
                        // still work on it.
                        var bytes = new byte[array.GetLength(0), array.GetLength(1)];
                        fixed (byte* dst = bytes) ShortenIntToByte(dst, src, count);
                        return bytes;
                    case 2:
                        var shorts = new ushort[array.GetLength(0), array.GetLength(1)];
                        fixed (ushort* dst = shorts) ShortenIntToUshort(dst, src, count);
                        return shorts;
                    default:
                        return array;
                }
            }
        }

        private unsafe Array Shorten(int[,,] array)
        {
            var count = array.Length;
            fixed (int* src = array)
            {
                switch (_bytesPerPixel)
                {
                    case 1:
                        var bytes = new byte[array.GetLength(0), array.GetLength(1), array.GetLength(2)];
                        fixed (byte* dst = bytes) ShortenIntToByte(dst, src, count);
                        return bytes;
                    case 2:
                        var shorts = new ushort[array.GetLength(0), array.GetLength(1), array.GetLength(2)];
                        fixed (ushort* dst = shorts) ShortenIntToUshort(dst, src, count);
                        return shorts;
                    default:
                        return array;
                }
            }
        }

        /// <summary>
        /// Only 2-D and 3-D byte and ushort arrays are recognised; every other array, int arrays
        /// included, counts as 4 bytes per element.
        /// </summary>
        private static int ElementSize(Array data)
        {
            if (data is byte[,] || data is byte[,,]) return 1;
            if (data is ushort[,] || data is ushort[,,]) return 2;
            return 4;
        }

        /// <summary>
        /// A [height, width] array is laid out row by row, as the frame is.
        /// </summary>
        private static void WriteImage2D(Array data, BufferFrame target)
        {
            // Pinned so the garbage collector cannot move the array during the raw copy; the
            // finally block frees it even when the lease or the copy throws.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                using (var tgt = target.GetBufferLease())
                {
                    // For example, a 100 by 50 ushort array gives 5000 elements times 2, which is
                    // 10000 bytes.
                    var bytes = (uint)(data.Length * ElementSize(data));
                    // The copy is clamped to BufferSize, so a larger image is cut off at the end,
                    // and a smaller one leaves the rest of the buffer as it was.
                    NativeMethods.RtlMoveMemoryUnchecked(tgt.Buffer, handle.AddrOfPinnedObject(), Math.Min(bytes, target.BufferSize));
                }
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// A [height, width, plane] array: pixels row by row, each pixel's planes reversed.
        /// </summary>
        private static unsafe void WriteImage3D(Array data, BufferFrame target)
        {
            var height = data.GetLength(0);
            var width = data.GetLength(1);
            var planes = data.GetLength(2);
            var size = ElementSize(data);
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                using (var tgt = target.GetBufferLease())
                {
                    var src = (byte*)handle.AddrOfPinnedObject();
                    var dst = (byte*)tgt.Buffer;
                    // The pixel count is clamped to what the buffer holds: 100 by 50 pixels with 3
                    // ushort planes is 5000 pixels of 6 bytes each, and a 24000-byte buffer limits
                    // the loop to 4000.
                    var pixels = Math.Min(height * width, (int)(target.BufferSize / (uint)(planes * size)));
                    for (var p = 0; p < pixels; p++)
                    {
                        for (var c = 0; c < planes; c++)
                        {
                            var from = src + (p * planes + c) * size;
                            // With 3 planes, plane c = 0 of a pixel lands in slot 2 and c = 2
                            // lands in slot 0, so R, G, B are stored as B, G, R.
                            var to = dst + (p * planes + (planes - 1 - c)) * size;
                            // Copying byte by byte lets the same loop serve both 1-byte and 2-byte
                            // elements.
                            for (var b = 0; b < size; b++)
                                to[b] = from[b];
                        }
                    }
                }
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
