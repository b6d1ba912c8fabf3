/*
 * Writes each captured frame as its own FITS file through the nom.tam.fits library. WriteFrameImpl
 * leases the frame's native buffer, and BufferToArray copies it into a managed array chosen by the
 * bytes per pixel element. A ReshapeArray overload then turns that array into a row-major jagged
 * image, one plane per colour for RGB, shifted so the significant bits fill a signed FITS integer
 * type. The frame's timing and extended data become header cards before the file is written.
 * Initialize puts the name provider into sequence mode, and loading is refused.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using nom.tam.fits;
using nom.tam.util;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    public class FitsFileWriter : FileWriterWithRichHeaders
    {
        public FitsFileWriter() : base(new FitsFileWriterInfo())
        {
        }

        public override int WrittenFrameCount { get; protected set; }

        public override CaptureFormat CaptureFormat => CaptureFormat.Fits;

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void WriteFrame(IntPtr intPtr, int p, string fileName, FrameInfo info)
        {
            // pixelData is a jagged [y][x] or [colour][y][x] array, and its element type (Int16 or
            // Int32) sets the image data type of the HDU.
            object pixelData = MarshalToCLR(intPtr, p);
            Fits f = new Fits();
            var hdu = FitsFactory.HDUFactory(pixelData);
            f.AddHDU(hdu);
            // The frame's time and exposure, then the attributed extended data and the camera's own cards.
            hdu.Header.AddValue("DATE-OBS", info.FrameStartTime ?? info.EndTimeStamp - TimeSpan.FromMilliseconds(info.ExposureMs ?? 0), "Start of exposure (UTC)");
            if (info.ExposureMs.HasValue) hdu.Header.AddValue("EXPTIME", info.ExposureMs.Value / 1000, "Exposure (s)");
            foreach (var header in ExtractHeadersFrom(info.ExtendedFrameData)) hdu.Header.AddValue(header.Key, header.Value.value, header.Value.comment);

            // The buffered stream is disposed before the file stream, so the FITS data is flushed
            // into the file before the file closes.
            using (FileStream fs = File.Create(fileName))
            {
                using (BufferedDataStream bds = new BufferedDataStream(fs))
                {
                    f.Write(bds);
                }
            }
        }

        protected override void WriteFrameImpl(FrameReference frame)
        {
            // The lease and then the frame are disposed when the write ends or throws, so the
            // native buffer is only read inside this block.
            using (frame)
            using (var lease = frame.Frame.GetBufferLease())
            {
                // The length passed on is in bytes, stride times height; for example, stride 2560
                // and height 1024 give 2,621,440 bytes.
                WriteFrame(lease.Buffer, frame.Frame.Info.Stride * frame.Frame.Info.Height, FileNameProvider.GetFilename(frame.Frame.Info, true), frame.Frame.Info);
            }
        }

        private object MarshalToCLR(IntPtr intPtr, int iLen)
        {
            return BufferToArray(intPtr, iLen);
        }

        private unsafe object BufferToArray(IntPtr ipUnpacked, int iLen)
        {
            // The element size picks the managed type: 1 byte gives byte[], 2 gives UInt16[] with
            // half as many elements, and 4 gives UInt32[] with a quarter. Any other size throws.
            switch (_bytesPerPixelElement)
            {
                case 1:
                    var managedData8 = new byte[iLen];
                    System.Runtime.InteropServices.Marshal.Copy(ipUnpacked, managedData8, 0, iLen);
                    return ReshapeArray(managedData8);
                case 2:
                    var managedData16 = new UInt16[iLen / 2];
                    // The array is pinned so native memory can be copied straight into it. iLen
                    // counts bytes, so 2048 bytes fill 1024 elements.
                    fixed (UInt16* bp = managedData16) { NativeMethods.RtlMoveMemory((IntPtr)bp, ipUnpacked, (UInt32)iLen); }
                    return ReshapeArray(managedData16);
                case 4:
                    var managedData32 = new UInt32[iLen / 4];
                    fixed (UInt32* bp = managedData32) { NativeMethods.RtlMoveMemory((IntPtr)bp, ipUnpacked, (UInt32)iLen); }
                    return ReshapeArray(managedData32);
                default:
                    throw new NotImplementedException();
            }
        }

        private object ReshapeArray(UInt32[] rawData)
        {
            int leftShift = 0;
            // A depth of 31 or more gets no shift. Below that, values move up so the top
            // significant bit lands on bit 30; 12-bit data shifts by 19, and 4095 becomes
            // 2,146,959,360, which fits in Int32.
            if (SignificantBitDepth < 31)
            {
                leftShift = 31 - SignificantBitDepth;
            }
            if (_colourSpaceId == ColourSpaceId.RGB)
            {
                var result = new int[3][][];
                for (int c = 0; c < 3; c++)
                {
                    // Channel c starts at interleaved element 2 - c, so output plane 0 takes the
                    // third element of each pixel and plane 2 takes the first. i steps by
                    // _colourPlanes and keeps running across rows, so no gap between rows is
                    // skipped.
                    int i = 2 - c;
                    result[c] = new int[_size.Height][];
                    for (var y = 0; y < _size.Height; y++)
                    {
                        result[c][y] = new Int32[_size.Width];
                        for (var x = 0; x < _size.Width; x++)
                        {
                            result[c][y][x] = (int)((rawData[i]) << leftShift);
                            i += _colourPlanes;
                        }
                    }
                }
                return result;
            }

            // Mono data is read one element per pixel, filling rows of _size.Width in order.
            var output = new int[_size.Height][];
            var ir = 0;
            for (var y = 0; y < _size.Height; y++)
            {
                output[y] = new Int32[_size.Width];
                for (var x = 0; x < _size.Width; x++)
                {
                    output[y][x] = (int)((rawData[ir]) << leftShift);
                    ir++;
                }
            }
            return output;
        }

        private object ReshapeArray(Byte[] rawData)
        {
            // 8-bit data shifts into the top of Int16; depth 8 gives a shift of 7, and 255 becomes
            // 32640.
            var leftShift = 15 - SignificantBitDepth;
            if (_colourSpaceId == ColourSpaceId.RGB)
            {
                var result = new Int16[3][][];
                for (int c = 0; c < 3; c++)
                {
                    int i = 2 - c;
                    result[c] = new Int16[_size.Height][];
                    for (var y = 0; y < _size.Height; y++)
                    {
                        result[c][y] = new Int16[_size.Width];
                        for (var x = 0; x < _size.Width; x++)
                        {
                            result[c][y][x] = (Int16)((rawData[i]) << leftShift);
                            i += _colourPlanes;
                        }
                    }
                }
                return result;
            }

            var output = new Int16[_size.Height][];
            var ir = 0;
            for (var y = 0; y < _size.Height; y++)
            {
                output[y] = new Int16[_size.Width];
                for (var x = 0; x < _size.Width; x++)
                {
                    output[y][x] = (Int16)((rawData[ir]) << leftShift);
                    ir++;
                }
            }
            return output;
        }

        private object ReshapeArray(UInt16[] rawData)
        {
            var leftShift = 0;
            // Full 16-bit values cannot fit in a signed Int16, so this data is widened to Int32
            // instead.
            if (SignificantBitDepth == 16) return ReshapeToInt32(rawData);
            // A depth of 15 is left unshifted; 12-bit data shifts by 3, and 4095 becomes 32760.
            if (SignificantBitDepth < 15)
            {
                leftShift = 15 - SignificantBitDepth;
            }
            if (_colourSpaceId == ColourSpaceId.RGB)
            {
                var result = new Int16[3][][];
                for (int c = 0; c < 3; c++)
                {
                    int i = 2 - c;
                    result[c] = new Int16[_size.Height][];
                    for (var y = 0; y < _size.Height; y++)
                    {
                        result[c][y] = new Int16[_size.Width];
                        for (var x = 0; x < _size.Width; x++)
                        {
                            result[c][y][x] = (Int16)((rawData[i]) << leftShift);
                            i += _colourPlanes;
                        }
                    }
                }
                return result;
            }

            var output = new Int16[_size.Height][];
            var ir = 0;
            for (var y = 0; y < _size.Height; y++)
            {
                output[y] = new Int16[_size.Width];
                for (var x = 0; x < _size.Width; x++)
                {
                    output[y][x] = (Int16)((rawData[ir]) << leftShift);
                    ir++;
                }
            }
            return output;
        }

        private object ReshapeToInt32(UInt16[] rawData)
        {
            // With depth 16 the shift is 15, so 65535 becomes 2,147,450,880, just under
            // Int32.MaxValue.
            var leftShift = 31 - SignificantBitDepth;
            if (_colourSpaceId == ColourSpaceId.RGB)
            {
                var result = new Int32[3][][];
                for (int c = 0; c < 3; c++)
                {
                    int i = 2 - c;
                    result[c] = new Int32[_size.Height][];
                    for (var y = 0; y < _size.Height; y++)
                    {
                        result[c][y] = new Int32[_size.Width];
                        for (var x = 0; x < _size.Width; x++)
                        {
                            result[c][y][x] = (rawData[i]) << leftShift;
                            i += _colourPlanes;
                        }
                    }
                }
                return result;
            }

            var output = new Int32[_size.Height][];
            var ir = 0;
            for (var y = 0; y < _size.Height; y++)
            {
                output[y] = new Int32[_size.Width];
                for (var x = 0; x < _size.Width; x++)
                {
                    output[y][x] = (rawData[ir]) << leftShift;
                    ir++;
                }
            }
            return output;
        }

        /// <summary>
        /// Each frame's file is opened and closed inside WriteFrame, so no stream is left open to
        /// finish or dispose.
        /// </summary>
        protected override void FinishImpl()
        {
        }

        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
        }

        /// <summary>
        /// FITS files are written only.
        /// </summary>
        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
        {
            throw new NotSupportedException("FITS files cannot be loaded");
        }

        protected override void Initialize()
        {
            // Sequence mode gives each frame its own numbered .fits file.
            FileNameProvider.Initialize(FileNameProviderModes.Sequence, ".fits");
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
