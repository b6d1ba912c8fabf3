/*
 * Saves frames as image files through System.Drawing, and loads them back through System.Drawing
 * or an OpenCV helper. Subclasses supply the image format, the extension and a palette test. Each
 * write asks FileNameProvider for the next name, fills a Bitmap from the frame, and saves it
 * through SaveBitmap, which logs failures around the overridable SaveViaDirectShow. Initialize
 * sets the provider to numbered sequence mode.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
    public abstract class GdiFileWriter : FileWriterBase
    {
        protected abstract ImageFormat GetImageFormat();

        protected abstract bool IsPalletized(string filePath);

        protected abstract string GetExtension();

        protected GdiFileWriter(IFileWriterInfo info)
            : base(info)
        {}

        /// <inheritdoc />
        public override int WrittenFrameCount { get; protected set; }

        protected override void WriteFrameImpl(FrameReference frameRef)
        {
            // Fetched outside the try so the catch block can check this path's directory.
            var filename = FileNameProvider.GetFilename(frameRef.Frame.Info, true);

            try
            {
                // Disposing the reference here releases the frame before the written file's length
                // is checked below.
                using (frameRef)
                {
                    var info = frameRef.Frame.Info;

                    // One-byte samples use the frame's own pixel format, and the frame fills the
                    // bitmap itself; wider samples go through the 48-bit RGB pointer copy.
                    if (_bytesPerPixelElement == 1)
                    {
                        var pf = info.GetPixelFormat();
                        using (var bm = BufferFrame.CreateBitmap(_width, _height, pf))
                        {
                            frameRef.Frame.UpdateBitmap(bm);
                            SaveBitmap(bm, filename);
                        }
                    }
                    else
                    {
                        using (var bm = BufferFrame.CreateBitmap(_width, _height, PixelFormat.Format48bppRgb))
                        using (var buffer = frameRef.Frame.GetBufferLease())
                        {
                            // Locks the whole image so Scan0 and Stride describe its rows for the
                            // copy; UnlockBits must come before saving.
                            var data = bm.LockBits(
                                new Rectangle(new Point(0, 0), new Size(_width, _height)),
                                ImageLockMode.ReadWrite,
                                PixelFormat.Format48bppRgb);

                            Fill16BitBuffer(data.Scan0, data.Stride, buffer.Buffer, info.ColorPlanes);
                            bm.UnlockBits(data);

                            SaveBitmap(bm, filename);
                        }
                    }
                }

                var outFile = new FileInfo(filename);
                // A file that exists but holds no bytes counts as a failed write.
                if (outFile.Length == 0)
                    throw new InvalidOperationException("Zero byte file created - this probably means the disk is full");
            }
            catch (ExternalException ex)
            {
                // Not sure why exactly this happens but in one case I tracked it
                // down to my directory having be deleted. Throw a more informative exception
                var file = new FileInfo(filename);
                // A missing folder becomes a DirectoryNotFoundException wrapping the original
                // error; any other case rethrows the original exception with its stack intact.
                if (!file.Directory.Exists)
                {
                    throw new DirectoryNotFoundException("The directory does not exist: " + file.DirectoryName + " ", ex);
                }
                throw;
            }
        }

        private void SaveBitmap(Bitmap bm, string filename)
        {
            try
            {
                SaveViaDirectShow(bm, filename);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Writing to {GetImageFormat()} file {filename} ({bm.Width}x{bm.Height}@{bm.PixelFormat})");
                throw;
            }
        }

        protected virtual void SaveViaDirectShow(Bitmap bm, string filename)
        {
            bm.Save(filename, GetImageFormat());
        }

        /// <summary>
        /// Copies 16-bit samples from a tightly packed frame buffer into a 48bpp bitmap, three
        /// ushorts per pixel. Stride is in bytes, so it is halved to move the ushort row pointer.
        /// For width 100 with 4 planes, the source advances 400 ushorts per row while a 600-byte
        /// stride moves the target 300.
        /// </summary>
        private unsafe void Fill16BitBuffer(IntPtr bitmapData, int stride, IntPtr pFrameData, int colorPlanes)
        {
            var bitmapHandle = (ushort*)bitmapData.ToPointer();
            var frameHandle = (ushort*)pFrameData.ToPointer();

            for (var y = 0; y < _height; y++)
            {
                var tmpBitmap = bitmapHandle;

                for (var x = 0; x < _width; x++)
                {
                    switch (colorPlanes)
                    {
                        // Mono: the single sample fills all three channels, giving grey.
                        case 1:
                            *tmpBitmap = *frameHandle;
                            tmpBitmap[1] = *frameHandle;
                            tmpBitmap[2] = *frameHandle;
                            tmpBitmap += 3;

                            frameHandle++;
                            break;

                        // Copies the first three samples in order and steps the source by the
                        // plane count, so a fourth sample is skipped.
                        case 3:
                        case 4: // just ignore the 4th channel if we have one
                            *tmpBitmap = *frameHandle;
                            tmpBitmap[1] = frameHandle[1];
                            tmpBitmap[2] = frameHandle[2];
                            tmpBitmap += 3;

                            frameHandle += colorPlanes;
                            break;

                        default:
                            throw new NotImplementedException();
                    }
                }
                bitmapHandle += (stride / 2);
            }
        }

        protected override void FinishImpl()
        {
        }

        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
        {
            // check if we are dealing with palletized pixel format archive
            if (IsPalletized(filePath))
            {
                // Palletized files are read through System.Drawing; the bitmap is disposed once
                // the BufferFrame has been built from it.
                using (var bm = new Bitmap(filePath))
                {
                    return new BufferFrame(bm, "Loaded from file", true);
                }
            }

            // https://stackoverflow.com/a/25134460
            if (filePath.Any(x => ((x > 127 || x < 32))))
            {
                // Any path character below 32 or above 127, such as 'é' (233), sends loading
                // through a temporary copy that is deleted after the frame is read.
                string tempFile = Path.GetTempFileName();
                File.Copy(filePath, tempFile, true);
                var frame = LoadViaOpenCVImpl(tempFile);
                File.Delete(tempFile);
                return frame;
            }
            else
            {
                return LoadViaOpenCVImpl(filePath);
            }
        }

        private static BufferFrame LoadViaOpenCVImpl(string filePath)
        {
            return OpenCVFrameExtensions.LoadImageViaOpenCV(filePath);
        }

        protected override void Dispose(bool disposing)
        {}

        protected override void Initialize()
        {
            FileNameProvider.Initialize(FileNameProviderModes.Sequence, GetExtension());
        }
    }
}
