/*
 * Describes PNG support and loads PNG frames. PngFileWriterInfo rates a frame layout into a
 * support level; OutputFormatChooser uses that level to list formats and choose its first lossless
 * default, then creates a PngFileWriter from GetWriterType. PngFileWriter relies on its OpenCV
 * base for writing and for most loading, and sends only palette-indexed files through a GDI+
 * Bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Info object describing the PNG file format
    /// </summary>
    class PngFileWriterInfo : GdiPlusFileWriterInfo
    {
        public override ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            // Up to two bytes per element and 16 significant bits pass. For example, 12-bit mono
            // in 2 bytes is accepted, but 4-byte elements are rejected.
            if (bytesPerPixelElement > 2) return ColourSpaceSupportLevel.NotSupported;
            if (significantBitDepth > 16) return ColourSpaceSupportLevel.NotSupported;

            switch (colourPlanes)
            {
                case 1:
                case 3:
                case 4:
                    break;
                default:
                    return ColourSpaceSupportLevel.NotSupported;
            }

            // Mono and BGR are Optimal. Any other colour space with 1, 3 or 4 planes is
            // Inefficient, which the chooser still counts as lossless.
            switch (colourSpaceId)
            {
                case ColourSpaceId.Mono: return ColourSpaceSupportLevel.Optimal;
                case ColourSpaceId.BGR: return ColourSpaceSupportLevel.Optimal;
                default: return ColourSpaceSupportLevel.Inefficient;
            }
        }

        public override string Description
        {
            get
            {
                return Resource.PngFileWriter_Description_PNG_files____png_;
            }
        }

        public override string Extension => "png";

        public override Type GetWriterType()
        {
            return typeof(PngFileWriter);
        }

        /// <summary>
        /// Leading and trailing dots are trimmed and the text is lowercased, so ".PNG" matches
        /// "png".
        /// </summary>
        public override bool CanReadExtension(string extension)
        {
            if (extension.Trim('.').ToLower() == Extension) return true;
            return false;
        }

        public override System.Collections.Generic.IEnumerable<string> GetReadableExtensions()
        {
            yield return "png";
        }
    }

    /// <summary>
    /// Writer adding support for reading/writing PNG files to OpenCvFileWriter
    /// </summary>
    public class PngFileWriter : OpenCvFileWriter
    {
        public PngFileWriter() : base(new PngFileWriterInfo())
        {
        }

        protected override int GetCompressionSettings()
        {
            return -1; // Default
        }

        protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
        {
            // Nothing do set up
        }

        protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
        {
            // On this path, targetColorPlanes and targetBitDepth are not used. The frame takes the
            // Bitmap's own layout.
            if (IsPalletized(filePath)) // OpenCV does not handle palletized PNG files righty
            {
                using (var bmp = new Bitmap(filePath))
                {
                    return new BufferFrame(bmp, "Loaded from file");
                }
            }
            else
            {
                return base.LoadFrameImpl(filePath, targetColorPlanes, targetBitDepth);
            }
        }

        protected static bool IsPalletized(string filePath)
        {
            using (var fs = File.OpenRead(filePath))
            {
                var buffer = new byte[32];
                // If the file is shorter than 26 bytes, the unread bytes stay zero. The check then
                // returns false, and the file goes to the OpenCV loader.
                fs.Read(buffer, 0, 32);

                // Byte 24 is the bit depth and 25 the colour type: A colour type of 3 is palletized
                return buffer[25] == 3 && buffer[24] == 8;
            }            
        }

        public override CaptureFormat CaptureFormat => CaptureFormat.Png;
    }
}
