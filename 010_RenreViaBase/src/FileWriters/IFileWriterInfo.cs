using RenreVia.Base.Interfaces;
using System;
using System.Collections.Generic;
namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Common information for video and static frame writers - the defining point is in how they handle each file:
    /// - video or single frame
    /// - multiple frames in one file or one frame per file
    /// </summary>
    public interface IFileWriterInfo
    {
        /// <summary>
        /// Indicates whether the file type is a video file, or the file type is for frames
        /// </summary>
        bool IsVideo { get; }

        /// <summary>
        /// Returns information about the ability of this format writer to write data with the specified
        /// colour space, bit depth and number of colour planes.
        /// </summary>
        /// <param name="colourSpaceId"></param>
        /// <param name="bytesPerPixelElement"></param>
        /// <param name="significantBitDepth"></param>
        /// <param name="colourPlanes"></param>
        /// <returns></returns>
        ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, Int32 bytesPerPixelElement, Int32 significantBitDepth, Int32 colourPlanes);

        /// <summary>
        /// Description and Extension identify the format, and Extension is the single extension
        /// used for writing.
        /// </summary>
        string Description { get; }
        string Extension { get; }
        /// <summary>
        /// GetWriterType returns the Type of the writer, not an instance of it.
        /// </summary>
        Type GetWriterType();
        /// <summary>
        /// CanReadExtension and GetReadableExtensions cover loading files, and a format can read
        /// more extensions than the one it writes.
        /// </summary>
        bool CanReadExtension(string extension);
        IEnumerable<string> GetReadableExtensions();
    }
}
