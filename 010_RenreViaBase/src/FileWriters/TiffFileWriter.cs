using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
	public class TiffFileWriter : OpenCvFileWriter
    {
        /// <summary>
        /// Persisted setting, off by default, so TIFF files are written uncompressed unless the
        /// user enables it.
        /// </summary>
        private readonly PersistedBool _compress = new PersistedBool("TiffWriting.Compress", false);

        public TiffFileWriter() : base(new TiffFileWriterInfo())
        {}

        /// <summary>
        /// The returned value is passed to OpenCV as its compression setting: 0 when compression is
        /// off, 1 when it is on.
        /// </summary>
        protected override int GetCompressionSettings()
        {
            if (!_compress.Value) return 0;

            // we could heuristically choose 8 bit or 16bit as that is fastest.
            // testing with 1024x1024 image compressed writes in ~0.1s and 150mb of images captures at ~60fps (video bandwidth 30mb/s) which is acceptable 
            return 1;
        }

        /// <inheritdoc />
        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
        }

        /// <inheritdoc />
        public override CaptureFormat CaptureFormat => CaptureFormat.Tiff;
    }
}
