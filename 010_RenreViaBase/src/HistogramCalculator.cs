/*
 * Builds pixel-value histograms from a frame buffer read through raw pointers. A frame is checked
 * for bit depth and its buffer is leased, then the pointer, dimensions and region go to the
 * pointer overload, which logs and rethrows any failure from CalculateImpl. CalculateImpl clips
 * the region, checks the buffer length, sizes the shared _values arrays to 256 or 65536 bins and
 * picks a scan routine by bytes per pixel. Each routine adds counts into _values, where index 0 is
 * luminance or mono, 1 red, 2 green and 3 blue. The arrays are then wrapped in a HistogramData.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Policy;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class HistogramCalculator
    {
        /// <summary>
        /// These are the four bin arrays the scan routines fill. ResetValues replaces them on every
        /// calculation and the returned HistogramData keeps the reference, so a later call does not
        /// alter an earlier result.
        /// </summary>
        int[][] _values;
        /// <summary>
        /// Scans without forcing raw data to mono, then lets HistogramData.Adjust keep one or four
        /// channels and fold the bins down to the effective bit depth. For example, a 16-bit frame
        /// with 12 effective bits ends up with 4096 bins.
        /// </summary>
        public HistogramData CalculateTrue(ICapturedFrame frame)
        {
            return this.Calculate(frame, false)?.Adjust(frame.Info.BitDepth, frame.Info.EffectiveBitDepth, frame.Info.ColorPlanes, frame.Info.IsRaw && frame.Debayer);
        }


        public HistogramData Calculate(ICapturedFrame frame, bool treatRawAsMono)
        {
            // The area is the whole frame, so every pixel is scanned.
            var area = new Rectangle(0, 0, frame.Info.Width, frame.Info.Height);
            return this.Calculate(frame, area, treatRawAsMono);
        }

        public  (double Mean, double Deviation) GetStats(ICapturedFrame frame, bool treatRawAsMono = false)
        {
            // The statistics come from channel 0, or from the summed colour channels when channel
            // 0 is empty, as HistogramData.GetStats does.
            return Calculate(frame, treatRawAsMono).GetStats();
        }
        public  HistogramData Calculate(ICapturedFrame frame, Rectangle rect, bool treatRawAsMono)
        {
            // Depths above 16 bits are refused because the largest bin array has 65536 entries,
            // one per 16-bit value.
            if (frame.Info.BitDepth > 16)
            {
                throw new InvalidOperationException($"Bit depth of {frame.Info.BitDepth} not supported in histogram calculations");
            }

            // Raw data is split into Bayer colour channels only when the frame asks for debayering
            // and the caller has not asked for mono. Otherwise it is counted as one grey channel.
            var debayer = frame.Info.IsRaw && frame.Debayer && !treatRawAsMono;
            
            // The lease is disposed once the scan returns. The result holds only its own count
            // arrays, not the buffer, and upsideDown is false here, so rows are read top-down.
            using (var bufferLease = frame.GetBufferLease())
            {
                return this.Calculate(bufferLease.Buffer, frame.Info.Width, frame.Info.Height, frame.Info.BytesPerPixel, (int)frame.BufferSize, rect, false, frame.Info.ColourSpaceId, debayer);
            }
        }

        /// <summary>
        /// On .NET Framework, HandleProcessCorruptedStateExceptions lets the catch below receive an
        /// AccessViolationException from a bad pointer. The exception is logged with the buffer
        /// address, length and geometry, and the bare throw then rethrows it with its original
        /// stack.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        // ReSharper disable once InconsistentNaming
        public  HistogramData Calculate(IntPtr pBuffer, int width, int height, int bytesPerPixel, int bufferlen,Rectangle rect, bool upsideDown, ColourSpaceId colorSpaceId, bool debayer)
        {
            try
            {
                return CalculateImpl(pBuffer, width, height, bytesPerPixel, bufferlen, rect, upsideDown, debayer, colorSpaceId);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Calculating Histogram of {pBuffer.ToHex()}+{bufferlen}, {width}x{height}@{bytesPerPixel}bpp, {rect}, {colorSpaceId}");
                if (e is AccessViolationException accessViolation)
                {
                    accessViolation.LogInfo();
                }
                throw;
            }
        }

        private  HistogramData CalculateImpl(IntPtr pBuffer, int width, int height, int bytesPerPixel, int bufferlen,Rectangle rect, bool upsideDown, bool debayer, ColourSpaceId colourSpaceId)
        {

            // Intersecting with the full image clips the region. A region that misses the image
            // entirely becomes Rectangle.Empty, which the check below treats as the whole image.
            var totalScanArea = new Rectangle(0, 0, width, height);
            //Sanitise the requested scan area by trimming to the full image
            rect = Rectangle.Intersect(rect, totalScanArea);

            // The buffer must hold the whole image, not just the region, because offsets and
            // strides are computed against the full width. For example, 640x480 at 2 bytes per
            // pixel needs 614400 bytes.
            if (width * height * bytesPerPixel > bufferlen)
                throw new InvalidOperationException($"Bad buffer size - expected {width}x{height}x{bytesPerPixel}={width * height * bytesPerPixel} bytes, but only found {bufferlen}");

            var RealWidth = width;
            var RealHeight = height;

            // The row stride in pixels equals the full image width, so rows are assumed to follow
            // each other with no padding.
            var totalPixelWidth = width;

            var xoffs = 0;
            var yoffs = 0;

            // For a flipped buffer the region is mirrored from the bottom: with height 480, Y 10
            // and region height 100, scanning starts at row 370. This must run before height is
            // overwritten with the region height.
            if (rect != Rectangle.Empty)
            {
                xoffs = rect.X;
                yoffs = rect.Y;
                if (upsideDown) yoffs = height - (yoffs + rect.Height);
                width = rect.Width;
                height = rect.Height;
            }

            xoffs = Math.Max(xoffs, 0);
            yoffs = Math.Max(yoffs, 0);
            width = Math.Min(width, RealWidth);
            height = Math.Min(height, RealHeight);

            // Formats with 16-bit samples (2 bytes mono or raw, 6 bytes RGB48, 8 bytes with four
            // words) need 65536 bins per channel. Every other format uses 256.
            ResetValues(bytesPerPixel == 2 || bytesPerPixel == 8 || bytesPerPixel == 6);
            
            // Sizes 1 and 2 go to the Bayer routines only when debayer is set. Any size other than
            // 1, 2, 3, 4, 6 or 8 throws.
            switch (bytesPerPixel)
            {
                case 1:
                    if (debayer)
                    {
                        ScanRaw8(pBuffer, totalPixelWidth, xoffs, yoffs, width, height, colourSpaceId);
                    }
                    else
                    {
                        ScanMono8(pBuffer, totalPixelWidth, xoffs, yoffs, width, height);
                    }
                    break;
                case 2:
                    if (debayer)
                    {
                        ScanRaw16(pBuffer, totalPixelWidth, xoffs, yoffs, width, height, colourSpaceId);
                    }
                    else
                    {
                        ScanMono16(pBuffer, totalPixelWidth, xoffs, yoffs, width, height);
                    }

                    break;
                case 3:
                    ScanRgb24(pBuffer, totalPixelWidth, xoffs, yoffs, width, height);
                    break;
                case 4:
                    ScanArgb32(pBuffer, totalPixelWidth, xoffs, yoffs, width, height);
                    break;
                case 8:
                    ScanArgb64(pBuffer, totalPixelWidth, xoffs, yoffs, width, height);
                    break;
                case 6:
                    ScanRgb48(pBuffer, totalPixelWidth, xoffs, yoffs, width, height);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"BytesPerPixel value of {bytesPerPixel} not supported in histogram calculations");
            }
            return new HistogramData(_values);
        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanRaw16(IntPtr pBuffer, int pixelStride, int xoffs, int yoffs, int width, int height, ColourSpaceId colourSpaceId)
        {
            // Moves the region so each 2x2 block starts on the red site. The loop below can then
            // read the four samples as red, green, green and blue whatever the Bayer order.
            AdjustArea(ref xoffs, ref yoffs, ref width, ref height, colourSpaceId);
            
            var pBuff = (ushort*)pBuffer + yoffs * pixelStride + xoffs;
            // Each pass reads two rows at once through pBuff2 and pBuff3, two samples per block. A
            // block adds 2 to luminance at the integer mean of its four samples and one count to
            // each colour bin. For samples 100, 200, 210 and 50, that luminance bin is 140.
            for (int row = 0; row < height; row += 2)
            {
                var pBuff2 = pBuff;
                var pBuff3 = pBuff2 + pixelStride;

                for (int i = 0; i < width; i += 2)
                {
                    var v1 = *pBuff2++;
                    var v2 = *pBuff2++;
                    var v3 = *pBuff3++;
                    var v4 = *pBuff3++;

                    _values[0][(v1 + v2 + v3 + v4) / 4] += 2;
                    _values[1][v1]++;
                    _values[2][v2]++;
                    _values[2][v3]++;
                    _values[3][v4]++;
                }
                // Skips both rows of the block pair just read.
                pBuff += pixelStride * 2;
            }
        }

        /// <summary>
        /// Moves the region origin onto an even position, then shifts it by one pixel in x and/or y
        /// so the top-left is the red site, trimming width or height by the same amount, and
        /// finally evens both sizes. For BGGR with X 3 and width 10, X becomes 2 then 3, and width
        /// becomes 9 then 8.
        /// </summary>
        private void AdjustArea(ref int xoffs, ref int yoffs, ref int width, ref int height,
            ColourSpaceId colourSpaceId)
        {
            //Set up so that xoffs and yoffs are pointing to the top left of a block of 4
            if (xoffs % 2 == 1) xoffs -= 1;
            if (yoffs % 2 == 1) yoffs -= 1;

            // Red sits at (1,1) of each block in BGGR, at (0,1) in GBRG, at (1,0) in GRBG and at
            // (0,0) in RGGB. The shifts below move the origin to that spot.
            switch (colourSpaceId)
            {
                case ColourSpaceId.Bayer_BGGR:
                    xoffs += 1;
                    width -= 1;
                    yoffs += 1;
                    height -= 1;
                    break;
                case ColourSpaceId.Bayer_GBRG:
                    yoffs += 1;
                    height -= 1;
                    break;
                case ColourSpaceId.Bayer_GRBG:
                    xoffs += 1;
                    width -= 1;
                    break;
                case ColourSpaceId.Bayer_RGGB:
                    break;
                default:
                    throw new InvalidOperationException($"Unhandled colour RAW space {colourSpaceId}");
            }

            //We've adjusted the height and width - re-adjust for a multiple of 2
            //to make 2x2 pixel blocks
            if (width % 2 == 1) width -= 1;
            if (height % 2 == 1) height -= 1;
        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanRaw8(IntPtr pBuffer, int pixelStride, int xoffs, int yoffs, int width, int height, ColourSpaceId colourSpaceId)
        {  
            // This is the same block walk as ScanRaw16 but over 8-bit samples, so every value and
            // every mean falls within 256 bins.
            AdjustArea(ref xoffs, ref yoffs, ref width, ref height, colourSpaceId);
            
            var pBuff = (byte*)pBuffer + yoffs * pixelStride + xoffs;
            for (int row = 0; row < height; row += 2)
            {
                var pBuff2 = pBuff;
                var pBuff3 = pBuff2 + pixelStride;

                for (int i = 0; i < width; i += 2)
                {
                    var v1 = *pBuff2++;
                    var v2 = *pBuff2++;
                    var v3 = *pBuff3++;
                    var v4 = *pBuff3++;

                    _values[0][(v1 + v2 + v3 + v4) / 4] += 2;
                    _values[1][v1]++;
                    _values[2][v2]++;
                    _values[2][v3]++;
                    _values[3][v4]++;
                }
                pBuff += pixelStride * 2;
            }
        }

        private static byte[][] GetIndices(ColourSpaceId colourSpaceId)
        {
            switch (colourSpaceId)
            {
                case ColourSpaceId.Bayer_RGGB:
                    return new[] { new byte[] { 1, 2 }, new byte[] { 2, 3 } };
                case ColourSpaceId.Bayer_GRBG:
                    return new[] { new byte[] { 2, 1 }, new byte[] { 3, 2 } };
                case ColourSpaceId.Bayer_GBRG:
                    return new[] { new byte[] { 2, 3 }, new byte[] { 1, 2 } };
                case ColourSpaceId.Bayer_BGGR:
                    return new[] { new byte[] { 3, 2 }, new byte[] { 2, 1 } };
                default:
                    throw new InvalidOperationException($"Unhandled colour RAW space {colourSpaceId}");
            }
        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanMono8(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            // Counts each byte once into channel 0 only, so the colour arrays stay at zero.
            var pBuff = (byte*)pBuffer + yoffs * pixelstride + xoffs;
            for (int row = 0; row < height; row++)
            {
                var pBuff2 = pBuff;

                for (int i = 0; i < width; i++)
                {
                    var val = *pBuff2++;
                    _values[0][val]++;
                }
                pBuff += pixelstride;
            }
        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanMono16(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            // Each 16-bit sample indexes the 65536-bin array directly, in channel 0 only.
            var pBuff = (ushort*)pBuffer + yoffs * pixelstride + xoffs;
            for (int row = 0; row < height; row++)
            {
                var pBuff2 = pBuff;

                for (int i = 0; i < width; i++)
                {
                    var val = *pBuff2++;
                    _values[0][val]++;
                }
                pBuff += pixelstride;
            }
        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanRgb24(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            // Offsets are in pixels and each pixel is three bytes stored blue, green, red, so both
            // the start and the stride are multiplied by 3. Luminance is the truncated mean: 10,
            // 20 and 31 give bin 20.
            var pBuff = (byte*)pBuffer + (pixelstride * yoffs + xoffs) * 3;

            for (int row = 0; row < height; row++)
            {
                var pBuff2 = pBuff;
                for (int i = 0; i < width; i++)
                {
                    var b = *pBuff2++;
                    var g = *pBuff2++;
                    var r = *pBuff2++;
                    _values[0][(b + g + r) / 3]++;
                    _values[1][r]++;
                    _values[2][g]++;
                    _values[3][b]++;
                }
                pBuff += pixelstride * 3;
            }

        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanArgb32(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            // Each pixel is read as one 32-bit word. Blue is the low byte, green the next, red the
            // third, and the top byte is ignored.
            var pBuff = (uint*)pBuffer + yoffs * pixelstride + xoffs;

            for (int row = 0; row < height; row++)
            {
                var pBuff2 = pBuff;
                for (int i = 0; i < width; i++)
                {
                    var pix = *pBuff2;
                    var b = (byte)(pix & 0x00ff);
                    var g = (byte)((pix & 0x00ff00) >> 8);
                    var r = (byte)((pix & 0x00ff0000) >> 16);
                    _values[0][(b + g + r) / 3]++;
                    _values[1][r]++;
                    _values[2][g]++;
                    _values[3][b]++;
                    pBuff2++;
                }
                pBuff += pixelstride;
            }

        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanArgb64(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            // Four 16-bit words per pixel are read as blue, green and red, and the fourth is
            // skipped by the extra increment. For that reason the start and the stride are
            // multiplied by 4.
            var pBuff = (ushort*)pBuffer + (pixelstride * yoffs + xoffs) * 4;

            for (int row = 0; row < height; row++)
            {
                var pBuff2 = pBuff;
                for (int i = 0; i < width; i++)
                {
                    var b = *pBuff2++;
                    var g = *pBuff2++;
                    var r = *pBuff2++;
                    _values[0][(b + g + r) / 3]++;
                    _values[1][r]++;
                    _values[2][g]++;
                    _values[3][b]++;
                    pBuff2++;
                }
                pBuff += pixelstride * 4;
            }

        }

        // ReSharper disable once InconsistentNaming
        unsafe private  void ScanRgb48(IntPtr pBuffer, int pixelstride, int xoffs, int yoffs, int width, int height)
        {
            // Three 16-bit words per pixel, in blue, green, red order, each index the 65536-bin
            // arrays.
            var pBuff = (ushort*)pBuffer + (pixelstride * yoffs + xoffs) * 3;

            for (int row = 0; row < height; row++)
            {
                var pBuff2 = pBuff;
                for (int i = 0; i < width; i++)
                {
                    var b = *pBuff2++;
                    var g = *pBuff2++;
                    var r = *pBuff2++;
                    _values[0][(b + g + r) / 3]++;
                    _values[1][r]++;
                    _values[2][g]++;
                    _values[3][b]++;
                }
                pBuff += pixelstride * 3;
            }
        }

        /// <summary>
        /// Allocates four zeroed arrays so counts never carry over from a previous frame.
        /// </summary>
        private void ResetValues(bool is16bit)
        {
            int size = is16bit ? 65536 : 256;
            _values = new[] { new int[size], new int[size], new int[size], new int[size] };
        }
    }
}
