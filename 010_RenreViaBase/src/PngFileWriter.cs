using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace RenreVia.Base
{
    /// <summary>
    /// Writes each frame as its own PNG file, always as RGB, so mono frames are spread across all
    /// three channels.
    /// </summary>
    public class PngFileWriter : FileWriterBase
    {
        public override string Description
        {
            get { return Resource.PngFileWriter_Description_PNG_files____png_; }
        }

        public override string Extension
        {
            get { return "png"; }
        }

        /// <summary>
        /// Get the number of frames written
        /// </summary>
        public override int WrittenFrameCount
        {
            get; protected set;
        }

        /// <summary>
        /// Write a frame to file
        /// </summary>
        public override void WriteFrame(IntPtr pFrameData, int iDataSize)
        {
            // Create a bitmap, regardless of the number input colour planes we will generate
            // an RGB image, because some software doesn't like mono PNGs and even if they support colour
            // PNG, only RGB is the real "standard"
           
            if (_bytesPerPixel == 1)
            {
                // One byte per channel: four bytes per destination pixel, the fourth forced to
                // 0xFF.
                using (var bitmap = new Bitmap(_width, _height, PixelFormat.Format32bppArgb))
                {
                    var data = bitmap.LockBits(
                        new Rectangle(new Point(0, 0), new Size(_width, _height)),                      // Just lock the whole picture
                        ImageLockMode.ReadWrite,                                                        // We'll read and write this memory
                        PixelFormat.Format32bppRgb);                                                    // I think it's easiest to write in 32 bit RGB mode

                    // Copy our data into the buffer
                    Fill8BitBuffer(data.Scan0, data.Stride, pFrameData, iDataSize);

                    // Unlock the bits
                    bitmap.UnlockBits(data);

                    // Flip - FITS images are upside down wrt to the bitmap orientation
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                    // Save as a PNG
                    bitmap.Save(_fnp.GetFilename(), ImageFormat.Png);
                }
            }
            else
            {
                // Two bytes per channel: three 16-bit values per pixel with no alpha, so there is
                // no fourth value to set.
                using(var bitmap = new Bitmap(_width, _height, PixelFormat.Format48bppRgb))
                {
                    var data = bitmap.LockBits(
                        new Rectangle(new Point(0, 0), new Size(_width, _height)),                      // Just lock the whole picture
                        ImageLockMode.ReadWrite,                                                        // We'll read and write this memory
                        PixelFormat.Format48bppRgb);                                                    // Write in 48 bit RGB mode, 3 x 16 bits per pixel

                    // Copy our data into the buffer
                    Fill16BitBuffer(data.Scan0, data.Stride, pFrameData, iDataSize);

                    // Unlock the bits
                    bitmap.UnlockBits(data);

                    // Flip - FITS images are upside down wrt to the bitmap orientation
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                    // Save as a PNG
                    bitmap.Save(_fnp.GetFilename(), ImageFormat.Png);
                }
            }
            // Counts only frames whose save returned; an exception from Save or the fill leaves
            // the count unchanged.
            WrittenFrameCount++;
        }

        public override void WriteFrame(IRawFrame frame)
        {
            // Takes ownership of the frame and disposes it even when the write throws.
            using (frame)
            {
                WriteFrame(frame.Buffer, frame.BuffSize);
            }
        }


        /// <summary>
        /// The source is packed with no row padding, width * colourPlanes bytes per row. Colour
        /// plane counts other than 1, 3 or 4 throw once the row-aware copy starts.
        /// </summary>
        private unsafe void Fill8BitBuffer(IntPtr bitmapData, int stride, IntPtr pFrameData, int iDataSize)
        {
            // Is the destination buffer the same as the source data supply?
            if(stride == (_width * _colourPlanes))
            {
                // Just do a straight copy
                NativeMethods.RtlMoveMemory(bitmapData, pFrameData, (uint)iDataSize);
            }
            else
            {
                // Do a "row-aware" copy
                byte* pbSrc = (byte*)bitmapData.ToPointer();
                // pbSrc marks the start of each destination row. pbData walks the source
                // continuously.
                byte* pbData = (byte*)pFrameData.ToPointer();

                for (int y = 0; y < _height; y++)
                {
                    byte* pbDest = pbSrc;
                    for (int x = 0; x < _width; x++)
                    {
                        switch (_colourPlanes)
                        {
                            case 1:     // Copy B&W to R, G & B
                                pbDest[0] = *pbData;
                                pbDest[1] = *pbData;
                                pbDest[2] = *pbData;
                                // Opaque alpha, so the saved PNG is not transparent.
                                pbDest[3] = 0xFF;

                                pbDest += 4; pbData += 1;
                                break;
                            case 3:     // Copy RGB
                                pbDest[0] = pbData[0];
                                pbDest[1] = pbData[1];
                                pbDest[2] = pbData[2];
                                pbDest[3] = 0xFF;

                                pbDest += 4; pbData += 3;
                                break;
                            // The fourth source byte is skipped.
                            case 4: // Copy RGBX 0_o
                                pbDest[0] = pbData[0];
                                pbDest[1] = pbData[1];
                                pbDest[2] = pbData[2];
                                pbDest[3] = 0xFF;

                                pbDest += 4; pbData += 4;
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                    }

                    // Steps by stride, not by the bytes written, because GDI+ rows may be padded.
                    pbSrc += stride;

                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "iDataSize")]
        private unsafe void Fill16BitBuffer(IntPtr bitmapData, int stride, IntPtr pFrameData, int iDataSize)
        {
            ushort* pwSrc = (ushort*)bitmapData.ToPointer();
            ushort* pwData = (ushort*)pFrameData.ToPointer();
            
            for (int y = 0; y < _height; y++)
            {
                ushort* pwDest = pwSrc;

                for (int x = 0; x < _width; x++)
                {
                    switch (_colourPlanes)
                    {
                        case 1:     // Copy B&W to R, G & B
                            pwDest[0] = *pwData;
                            pwDest[1] = *pwData;
                            pwDest[2] = *pwData;

                            pwDest += 3; pwData += 1;
                            break;
                        case 3:     // Copy RGB
                            pwDest[0] = pwData[0];
                            pwDest[1] = pwData[1];
                            pwDest[2] = pwData[2];

                            pwDest += 3; pwData += 3;
                            break;
                        // The fourth source value is dropped, so only three are written.
                        case 4: // Copy RGBA 0_o
                             pwDest[0] = pwData[0];
                             pwDest[1] = pwData[1];
                             pwDest[2] = pwData[2];

                             pwDest += 3; pwData += 4;
                             break;

                        default:
                            throw new NotImplementedException();
                    }
                }

                // Stride is in bytes but the pointer is in ushorts, so it is halved. For example,
                // width 5 gives 30 bytes, padded to a stride of 32, which is 16 ushorts.
                pwSrc += stride / 2;
            }
        }

        /// <summary>
        /// Each frame is a complete file once saved, so nothing is left to flush.
        /// </summary>
        public override void Finish()
        {
            // Nothing to do
        }

        /// <summary>
        /// Accepts Mono or RGB with at most 2 bytes per pixel, up to 16 significant bits, and 1, 3
        /// or 4 planes. These match the cases the fill methods handle.
        /// </summary>
        public override ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixel, int significantBitDepth, int colourPlanes)
        {
            switch (colourSpaceId)
            {
                case ColourSpaceId.Mono:
                case ColourSpaceId.RGB:
                    if (bytesPerPixel > 2)
                    {
                        return ColourSpaceSupportLevel.NotSupported;
                    }
                    else if (significantBitDepth > 16)
                    {
                        return ColourSpaceSupportLevel.NotSupported;
                    }

                    switch (colourPlanes)
                    {
                        case 1:
                        case 3:
                        case 4:
                            return ColourSpaceSupportLevel.Optimal;
                        default:       // Can't handle, e.g. YCbCr (great shame, but never mind!)
                            return ColourSpaceSupportLevel.NotSupported;
                    }
                default:
                    return ColourSpaceSupportLevel.NotSupported;
            }

        }

        protected override void Dispose(bool disposing)
        {
            // Nothing to do
        }

        protected override void Initialize()
        {
            // Sequence mode makes each GetFilename call produce the next numbered file.
            _fnp.Initialize(FileNameProviderModes.Sequence, "png");
        }
    }
}
