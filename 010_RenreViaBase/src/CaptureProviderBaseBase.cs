using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace RenreVia.Base
{
    /// <summary>
    /// Provides common base behaviour for camera capture providers
    /// </summary>
    public abstract class CaptureProviderBaseBase
    {
        /// <summary>
        /// Tries writers in order: the chosen writer if it writes stills, then the preferred still
        /// format, then PNG, then FITS, which is returned without a check.
        /// </summary>
        public static ICaptureFileWriter CaptureFileWriter(OutputFormatChooser outputFormatChooser, IColourSpace colourSpace)
        {
            var writer = outputFormatChooser.GetWriter();
            // A video writer is rejected even when it supports the format, because a still-image
            // writer is needed.
            if (IsCompatible(writer, colourSpace) && !writer.IsVideo)
            {
                return writer;
            }
            writer.Dispose();
            // See if the preferred still format will work
            var preferredFormat = RenreVia.Base.FileWriters.OutputFormatChooser.GetAvailableOutputFormats().
                Where(x => !x.IsVideo).
                FirstOrDefault(x => x.Extension.ToLower() == Properties.Settings.Default.PreferredStillFileFormat.ToLower());

            // The extension match ignores case. If no still format has that extension, this step
            // is skipped.
            if (preferredFormat != null)
            {
                writer = (ICaptureFileWriter)Activator.CreateInstance(preferredFormat.GetWriterType());
                if (IsCompatible(writer, colourSpace))
                {
                    return writer;
                }
                writer.Dispose();
            }

            // It didn't work. Try PNG
            writer = new PngFileWriter();
            if (IsCompatible(writer, colourSpace))
            {
                return writer;
            }
            writer.Dispose();
            // Neither work - use FITS
            return new FitsFileWriter();
        }

        /// <summary>
        /// Returns true with the writer still usable. On false, or when the check throws, the
        /// writer has already been disposed.
        /// </summary>
        private static bool IsCompatible(ICaptureFileWriter fileWriter, IColourSpace colourSpace)
        {
            try
            {
                // Any support level other than NotSupported counts as compatible.
                if (fileWriter.CanSupportFormat(colourSpace.ColourSpaceId, colourSpace.BytesPerPixelElement, colourSpace.BitDepth, colourSpace.ColorPlanes) != ColourSpaceSupportLevel.NotSupported)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Something went wrong - we better get that file writer sorted out as it may hold a device handle
                fileWriter.Dispose();
                throw;
            }
            fileWriter.Dispose();
            return false;
        }
    }
}
