/*
 * Writes frames as JPEG files at a fixed quality of 95 through the System.Drawing writer path, and
 * states which frame formats and file extensions JPEG handles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    class JpgFileWriterInfo : GdiPlusFileWriterInfo
    {
        /// <summary>
        /// Accepts only 1-byte samples of at most 8 bits in 1, 3 or 4 planes of a non-raw RGB or
        /// Mono colour space. A 16-bit mono frame already fails the first check.
        /// </summary>
        public override ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            if (bytesPerPixelElement > 1) return ColourSpaceSupportLevel.NotSupported;
            if (significantBitDepth > 8) return ColourSpaceSupportLevel.NotSupported;
            if (colourPlanes != 3 && colourPlanes != 1 && colourPlanes != 4) return ColourSpaceSupportLevel.NotSupported;
            if (colourSpaceId.IsRaw()) return ColourSpaceSupportLevel.NotSupported;
            var result = colourSpaceId == KnownColourSpaceId.RGB || colourSpaceId == KnownColourSpaceId.Mono;
            // lossy because of jpg compression
            return result ? ColourSpaceSupportLevel.Lossy : ColourSpaceSupportLevel.NotSupported;
        }

        public override string Description => "JPEG files (*.jpg)";
        public override string Extension => "jpg";

        public override Type GetWriterType() => typeof(JpgFileWriter);

        public override bool CanReadExtension(string extension)
        {
            // Leading and trailing dots are trimmed and case is ignored, so '.JPEG' matches.
            var ext = extension.Trim('.').ToLower();
            if (ext == "jpg" || ext == "jpeg")
                return true;
            return false;
        }

        public override System.Collections.Generic.IEnumerable<string> GetReadableExtensions()
        {
            yield return "jpg";
            yield return "jpeg";
        }
    }

    public class JpgFileWriter : GdiFileWriter
    {
        public JpgFileWriter() : base(new JpgFileWriterInfo())
        {}

        /// <summary>
        /// Returns the first installed codec whose FormatID equals the format's Guid, or null when
        /// none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            var encoders = ImageCodecInfo.GetImageDecoders();
            foreach (var encoder in encoders)
            {
                if (encoder.FormatID == format.Guid)
                    return encoder;
            }
            return null;
        }

        protected override void SaveViaDirectShow(Bitmap bm, string filename)
        {
            ImageCodecInfo jpgEncoder = GetEncoder(ImageFormat.Jpeg);
            var myEncoder = Encoder.Quality;
            var myEncoderParameters = new EncoderParameters(1);
            // System.Drawing quality runs from 0 to 100; 95 favours image quality over file size.
            var myEncoderParameter = new EncoderParameter(myEncoder, 95L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            
            bm.Save(filename, jpgEncoder, myEncoderParameters);
        }

        protected override ImageFormat GetImageFormat()
        {
            return ImageFormat.Jpeg;
        }

        /// <summary>
        /// JPEG files are never treated as palletized, so loading always goes through the OpenCV
        /// path.
        /// </summary>
        protected override bool IsPalletized(string filePath)
        {
            return false;
        }

        protected override string GetExtension()
        {
            return "jpg";
        }

        /// <inheritdoc />
        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
        }

        /// <inheritdoc />
        public override CaptureFormat CaptureFormat => CaptureFormat.Jpeg;
    }
}
