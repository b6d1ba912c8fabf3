using AviFile;
using RenreVia.Base;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// This writes frames from the container to an avi file.
    /// UNIX users need to bear in mind that AviFile relies on some windows specific DLLs so this won't work in UNIX!
    /// </summary>
    internal class AviFileWriter : FileWriterBase
    {
        private AviManager _avi;
        /// <summary>
        /// Guards _avi and _video so that Finish cannot close the file while a frame is being
        /// added.
        /// </summary>
        private object _lock = new object();
        private VideoStream _video;

        public AviFileWriter() : base(new AviFileWriterInfo()) { }

        #region ICaptureFileWriter Members

        private void WriteFrame(IntPtr pFrameData, int iDataSize)
        {
            //We are just writing single frames so we don't need to use update to add complete frames
            //Use a threading lock to avoid simultaneous writing
            lock (_lock)
            {
                if (_avi != null)
                {
                    // The stride is taken from the buffer size. For example, a 640x480 RGB frame
                    // of 921600 bytes gives 921600 / 480 = 1920 bytes per row. If the file is not
                    // open yet, or Finish has already run, the frame is dropped.
                    _video.AddFrame(pFrameData, _width, _height, iDataSize / _height, GetPixelFormat());
                }
            }
        }

        protected override void WriteFrameImpl(FrameReference frame)
        {
            // The frame is disposed after writing, even when it was dropped or the write threw, so
            // callers must not use it afterwards.
            using (frame)
            using (var lease = frame.Frame.GetBufferLease())
            {
                WriteFrame(lease.Buffer, frame.Frame.Info.Stride * frame.Frame.Info.Height);
            }
        }

        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
        }

        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
        {
            throw new NotSupportedException("AVI files cannot be loaded");
        }

        public override CaptureFormat CaptureFormat => CaptureFormat.Avi;

        protected override void FinishImpl()
        {
            lock (_lock)
            {
                // Because _avi is nulled under the lock, any later WriteFrame drops its frame
                // instead of writing to a closed file.
                _avi.Close();
                _avi = null;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Bayer layouts are refused. Mono and RGB are accepted only at one byte and at most 8
        /// significant bits per channel. Any other colour space throws instead of returning
        /// NotSupported.
        /// </summary>
        private static ColourSpaceSupportLevel CanWriteFormat(ColourSpaceId colourSpaceId, int bytesPerPixel, int significantBitDepth, int colourPlanes)
        {
            switch (colourSpaceId)
            {
                case ColourSpaceId.Bayer_RGGB:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Bayer_GRBG:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Bayer_GBRG:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Bayer_BGGR:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Bayer_CYYM:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Bayer_YMCY:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Bayer_MYYC:
                    return ColourSpaceSupportLevel.NotSupported;

                case ColourSpaceId.Mono:
                case ColourSpaceId.RGB:

                    //We only support 8 bit mono, gray, and 24bit colour
                    if (bytesPerPixel > 1 || significantBitDepth > 8)
                    {
                        return ColourSpaceSupportLevel.NotSupported;
                    }

                    // These plane counts are the only ones GetPixelFormat can map.
                    switch (colourPlanes)
                    {
                        case 1:
                        case 3:
                        case 4:
                            return ColourSpaceSupportLevel.Optimal;

                        default:
                            return ColourSpaceSupportLevel.NotSupported;
                    }

                default:
                    throw new ArgumentOutOfRangeException("colourSpaceId");
			}
		}

		public override int WrittenFrameCount { get; protected set; }

		protected override void Initialize()
		{
			// All frames go into one file with the .avi extension.
			if (CanWriteFormat(_colourSpaceId, _bytesPerPixelElement, SignificantBitDepth, _colourPlanes) == ColourSpaceSupportLevel.NotSupported)
				throw new InvalidOperationException("Cannot write this colour space to Avi");
			FileNameProvider.Initialize(FileNameProviderModes.SingleFile, Extension);
			_avi = new AviManager(FileNameProvider.GetFilename(), false);

            // The bitmap exists only to read the padded row stride for this pixel format. For
            // example, an 8bpp bitmap 641 pixels wide has a stride of 644, because rows are padded
            // to 4 bytes.
            using (Bitmap SampleBitmap = CreateBitmap())
            {
                BitmapData testData = SampleBitmap.LockBits(new Rectangle(new Point(0, 0), SampleBitmap.Size)
                            , ImageLockMode.ReadOnly, SampleBitmap.PixelFormat);

                Avi.AVICOMPRESSOPTIONS options = new Avi.AVICOMPRESSOPTIONS();
                options.fccType = (uint)Avi.streamtypeVIDEO;
                options.fccHandler = (uint)Avi.mmioStringToFOURCC("i420", 0);

                options.lpParms = IntPtr.Zero;
                options.lpFormat = IntPtr.Zero;

                //evidently the byte size of dwFlags, dwMask, and three other ints, need memory allocated and zeroed.
                options.cbParms = 56;
                options.lpParms = Marshal.AllocCoTaskMem(56);
                // AllocCoTaskMem does not clear the memory it returns, so the parameter block is
                // zeroed here.
                NativeMethods.ZeroMemory(options.lpParms, (int)options.cbParms);

                // need to add stride because otherwise you have to use a multiple of 4 for width and height or corrupt image
                // need to multiple by _colourPlanes and bytesPerPixel to get the stride right
                _video = _avi.AddVideoStream(options, 30, (testData.Stride * _height * _colourPlanes * _bytesPerPixelElement), _width, _height, SampleBitmap.PixelFormat);

                SampleBitmap.UnlockBits(testData);
            }
		}

		private Bitmap CreateBitmap()
		{
			return new Bitmap(_width, _height, GetPixelFormat());
		}

		/// <summary>
		/// Maps the plane count to a pixel format: 1 gives 8bpp indexed, 3 gives 24bpp, 4 gives
		/// 32bpp. The wider formats are picked only when bytesPerPixel is not 1. Any other plane
		/// count throws.
		/// </summary>
		private PixelFormat GetPixelFormat()
		{
			if (_colourPlanes == 1)
			{
				if (_bytesPerPixelElement != 1)
				{
					return PixelFormat.Format16bppGrayScale;
				}
                else
                {
                    return PixelFormat.Format8bppIndexed;
                }
            }

			if (_colourPlanes == 3)
			{
				if (_bytesPerPixelElement != 1)
				{
					return PixelFormat.Format48bppRgb;
				}
                else
                {
                    return PixelFormat.Format24bppRgb;
                }
            }

            if (_colourPlanes == 4)
            {
                if (_bytesPerPixelElement != 1)
                {
                    return PixelFormat.Format64bppArgb;
                }
                else
                {
                    return PixelFormat.Format32bppRgb;
                }
            }

            throw new InvalidOperationException("Cannot write this colour space to Avi");
		}

		/// <summary>
		/// The file is not closed here. Only Finish closes it.
		/// </summary>
		protected override void Dispose(Boolean bDisposing)
		{
            // no disposal code currently needed - just a place holder        
		}

		#endregion

		/// <summary>
		/// As we're dealing with external native methods, putting the class here
		/// makes sure none of this class is loaded until it's needed
		/// </summary>
        private static class NativeMethods
		{
			[DllImport("Kernel32.dll", EntryPoint = "RtlZeroMemory", SetLastError = false)]
			public static extern void ZeroMemory(IntPtr dest, int size);
		}
	}
}
