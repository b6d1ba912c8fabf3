// Stands in for AviFile (the AviFile library over Windows' Video for Windows), not served on NuGet: VideoStream, the video stream of an
// AviManager's file; each frame is stored as an uncompressed bottom-up DIB.

using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AviFile
{
    public class VideoStream
    {
        private readonly AviManager _owner;
        private readonly int _width;
        private readonly int _height;

        internal VideoStream(AviManager owner, int width, int height, PixelFormat format)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "The frame size must be positive");
            _owner = owner;
            _width = width;
            _height = height;
            BytesPerPixel = BytesPerPixelOf(format);
            RowBytes = (_width * BytesPerPixel + 3) & ~3;
        }

        internal int BytesPerPixel { get; }

        /// <summary>A DIB row: the pixels padded to a multiple of 4 bytes.</summary>
        internal int RowBytes { get; }

        internal int FrameBytes => RowBytes * _height;

        private static int BytesPerPixelOf(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Format8bppIndexed:
                    return 1;
                case PixelFormat.Format24bppRgb:
                    return 3;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                    return 4;
                default:
                    throw new NotSupportedException("AVI frames of " + format + " are not supported");
            }
        }

        /// <summary>
        /// Adds one frame from top-down rows of <paramref name="stride"/> bytes; the rows are stored
        /// bottom-up, as a DIB with a positive height is.
        /// </summary>
        public void AddFrame(IntPtr data, int width, int height, int stride, PixelFormat format)
        {
            if (data == IntPtr.Zero)
                throw new ArgumentNullException(nameof(data));
            if (width != _width || height != _height)
                throw new ArgumentException("The frame size differs from the stream's");
            if (BytesPerPixelOf(format) != BytesPerPixel)
                throw new ArgumentException("The pixel format differs from the stream's");
            int rowPixelsBytes = _width * BytesPerPixel;
            if (Math.Abs(stride) < rowPixelsBytes)
                throw new ArgumentException("The stride is shorter than a row", nameof(stride));

            var dib = new byte[FrameBytes];
            for (int y = 0; y < _height; y++)
            {
                var source = new IntPtr(data.ToInt64() + (long)y * stride);
                Marshal.Copy(source, dib, (_height - 1 - y) * RowBytes, rowPixelsBytes);
            }
            _owner.WriteFrameChunk(dib);
        }
    }
}
