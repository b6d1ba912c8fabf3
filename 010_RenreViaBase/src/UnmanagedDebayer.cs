/*
 * Three RGBDeBayerBase subclasses hand the whole debayer to native routines. The routine is chosen
 * by source sample type (8-bit, 16-bit or signed 16-bit) and by target format. RGBDeBayer8 is a
 * managed 8-bit version built on CSharpDebayerBase. Each native call gets width, height, the Bayer
 * layout as an integer, the target pointer and stride, and the source pointer followed by Width.
 */
using System;
using System.Drawing.Imaging;

namespace RenreVia.Base
{
    internal class UnmanagedDebayer8 : RGBDeBayerBase
    {
        public UnmanagedDebayer8(ICapturedFrame frame, IDebayerTarget target) : base(frame, target)
        {
        }

        protected override void ExecuteImpl(IBufferAccessLease bufferAccessLease, ITargetBuffer target)
        {
            // 24bpp has its own routine. Every other format the base accepts (32, 48 or 64 bpp)
            // goes to Debayer8.
            if (TargetPixelFormat == PixelFormat.Format24bppRgb)
            {
                NativeMethods.Debayer8ToRGB24(Width, Height, (int)ColourSpaceId, target.Buffer, target.Stride, bufferAccessLease.Buffer, Width);
            }
            else
            { 
                NativeMethods.Debayer8(Width, Height, (int)ColourSpaceId, target.Buffer, target.Stride, bufferAccessLease.Buffer, Width);
            }
        }
    }

    internal class UnmanagedDebayer16 : RGBDeBayerBase
    {
        public UnmanagedDebayer16(ICapturedFrame frame, IDebayerTarget target) : base(frame, target)
        {
        }

        protected override void ExecuteImpl(IBufferAccessLease bufferAccessLease, ITargetBuffer target)
        {
            // 48bpp has its own routine, and 24, 32 and 64 bpp targets go to Debayer16.
            if(TargetPixelFormat == PixelFormat.Format48bppRgb)
            {
                NativeMethods.Debayer16ToRGB48(Width, Height, (int)ColourSpaceId, target.Buffer, target.Stride, bufferAccessLease.Buffer, Width);
            }
            else
            {
                NativeMethods.Debayer16(Width, Height, (int)ColourSpaceId, target.Buffer, target.Stride, bufferAccessLease.Buffer, Width);
            }
        }
    }

    internal class UnmanagedDebayer16Signed : RGBDeBayerBase
    {
        public UnmanagedDebayer16Signed(ICapturedFrame frame, IDebayerTarget target) : base(frame, target)
        {
        }

        protected override void ExecuteImpl(IBufferAccessLease bufferAccessLease, ITargetBuffer target)
        {
            // This follows the same 48bpp split as the unsigned 16-bit version, using the signed
            // routines.
            if (TargetPixelFormat == PixelFormat.Format48bppRgb)
            {
                NativeMethods.Debayer16ToRGB48Signed(Width, Height, (int)ColourSpaceId, target.Buffer, target.Stride, bufferAccessLease.Buffer, Width);
            }
            else
            {
                NativeMethods.Debayer16Signed(Width, Height, (int)ColourSpaceId, target.Buffer, target.Stride, bufferAccessLease.Buffer, Width);
            }
        }
    }

    // This version is for 8 bit images
    public unsafe class RGBDeBayer8 : CSharpDebayerBase
    {
        /// <summary>
        /// The pointer is set by SetSourceData at the start of each Execute and is read by every
        /// parallel ProcessRow call.
        /// </summary>
        private byte* _rawData;

        public RGBDeBayer8(ICapturedFrame frame, IDebayerTarget target) : base(frame, target)
        {
        }

        protected override void SetSourceData(IntPtr buffer)
        {
            _rawData = (byte*)buffer.ToPointer();
        }

        /// <summary>
        /// Writes one 32-bit pixel per source pixel, so the target must be 4 bytes per pixel;
        /// CSharpDebayerBase refuses any other target.
        /// </summary>
        protected override void ProcessRow(int y)
        {
            int width = Width;
            // The source is one byte per pixel in packed rows, so row y starts at width * y; the
            // +1 skips column 0.
            byte* rawPtr = _rawData + width * y + 1;
            // skip first col of target as we fixed this afterwards
            int* tgtPtr = (int*)((byte*)_target.Buffer.ToPointer() + y * _target.Stride + 4);
            for (int x = 1; x < width - 1; x++)
            {
                // Example: y = 3, x = 2 gives 1 * 2 + 0 = 2, the third matrix row.
                int matrixId = (y % 2) * 2 + (x % 2);
                int colData = 0;
                for (int i = 0; i < 3; i++)
                {
                    // After three passes the first channel sits in bits 16 to 23, the second in 8
                    // to 15 and the third in 0 to 7. The top byte stays 0.
                    colData = colData << 8;
                    switch (_matrices[matrixId, i])
                    {
                        case MatrixIds.I:
                            colData += *rawPtr;
                            break;
                        case MatrixIds.H:
                            // Integer division truncates, e.g. neighbours 7 and 8 give 7.
                            colData += (*(rawPtr + 1) + *(rawPtr - 1)) / 2;
                            break;
                        case MatrixIds.V:

                            // Moving the pointer by width reaches the same column one row below or
                            // above. Both rows exist because y stays within 1 to Height - 2.
                            colData += (*(rawPtr + width) + *(rawPtr - width)) / 2;
                            break;
                        case MatrixIds.X:
                            // The largest sum is 4 * 255 = 1020, and the average is at most 255,
                            // so it fits its byte after the shift.
                            colData += (*(rawPtr + width + 1) + *(rawPtr + width - 1) + *(rawPtr - width - 1) + *(rawPtr - width + 1)) / 4;
                            break;
                        case MatrixIds.P:
                            colData += (*(rawPtr + width) + *(rawPtr - width) + *(rawPtr + 1) + *(rawPtr - 1)) / 4;
                            break;
                    }
                }
                *tgtPtr = colData;
                // The target and source pointers advance together, one pixel each per column.
                tgtPtr++;
                rawPtr++;
            }
        }
    }
}
