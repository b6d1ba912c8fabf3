/*
 * Converts one row at a time of a 16-bit Bayer mosaic into packed 32-bit pixels, scaling each
 * sample down to 8 bits. SetSourceData stores the raw buffer pointer that ProcessRow reads, so it
 * must run before any row is processed. For each of the four Bayer positions and each of three
 * channels, the base class's _matrices table chooses whether that channel comes from the pixel
 * itself or from an average of its neighbours.
 */
using System;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System.Windows.Threading;
using System.Drawing.Imaging;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class RGBDeBayer16 : CSharpDebayerBase
    {
        private unsafe ushort* _rawData;

        /// <summary>
        /// Divisor that maps a 16-bit sample to 8 bits, e.g. 51200 / 256 = 200.
        /// </summary>
        private const int _scale = 256;
        public RGBDeBayer16(ICapturedFrame frame, IDebayerTarget target)
            : base(frame, target)
        { }
        protected override unsafe void SetSourceData(IntPtr buffer)
        {
            _rawData = (ushort*)buffer.ToPointer();
        }

        protected override unsafe void ProcessRow(int y)
        {
            int width = Width;

            int matrixIndex = 0;

            // Source index of pixel (1, y). The loop runs i from 1 to width-2, so the first and
            // last columns are never written and the left and right neighbour reads stay within
            // the row.
            int row1 = (width) * (y) + 1;
            int* buf1; 

            int len = width - 1;

            ushort* data = _rawData;
            
            // Starts 4 bytes into target row y, so output column i lines up with source column i
            // at one 32-bit pixel each.
            buf1 = (int*)((byte*)((IntPtr)_target.Buffer).ToPointer() + y * _target.Stride + 4);

            matrixIndex = (y % 2) * 2;
            for (int i = 1; i < len; i++)
            {
                // Bayer position 0-3: even rows use 0 and 1, odd rows use 2 and 3, alternating
                // with column parity.
                int index = matrixIndex + (i) % 2;

                var row = 0;
                for (int c = 0; c < 3; c++)
                {
                    // Shifting before each add puts channel 0 in bits 16-23, channel 1 in bits
                    // 8-15 and channel 2 in the low byte, and leaves the top byte at 0.
                    row = row << 8;

                    switch (_matrices[index, c])
                    {
                        case MatrixIds.I:
                            row += (byte)(data[(row1)] / (float)_scale);
                            break;
                        case MatrixIds.H:
                            // Average of the left and right neighbours, e.g. (1000 + 3000) / 512 =
                            // 7.8, which the byte cast truncates to 7.
                            row += (byte)((data[(row1) + 1] 
                                           +
                                           (data[(row1) - 1])) /
                                          (float)(2 * _scale));
                            break;
                        case MatrixIds.V:
                            row += (byte)((data[(row1) + (width)]
                                           +
                                           (data[(row1) - (width)])) / (2 * _scale));
                            break;
                        case MatrixIds.X:
                            row += (byte)((data[(row1) + (width) + 1] +
                                           (data[(row1) + (width) - 1]) +
                                           (data[(row1) - ((width) + 1)]) + (data[(row1) - ((width) - 1)])) /
                                          (float)(4 * _scale));
                            break;
                        case MatrixIds.P:
                            row += (byte)((data[(row1) + (width)] +
                                           (data[(row1) - (width)]) +
                                           (data[(row1) + 1]) +
                                           (data[(row1) - 1])) /
                                          (float)(4 * _scale));
                            break;

                    }
                }

                ////Write RGB-Data
                *buf1 = row;

                buf1++;
                row1++;
            }
        }
    }
}
