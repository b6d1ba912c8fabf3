using System;
using System.Linq;
namespace RenreVia.Base.FileWriters
{
    public interface IFileNameProvider
    {
        void SetDateTime(DateTime dtLocalTime);
        /// <summary>
        /// Initialize receives the capture mode and the file extension this provider will use.
        /// </summary>
        void Initialize(FileNameProviderModes mode, string extension);

        /// <summary>
        /// Get a filename to write out, optionally first creating the directory
        /// in which the filename will resule (if the filename provider writes to
        /// different directories). The optional frameInfo parameter is used to add
        /// extra metadata to the file name if the FileNameProvider in use supports it.
        /// </summary>
        /// <param name="createDir">True to create the output directory, false to just
        /// get the filename</param>
        /// <param name="frameInfo">Optional frame information that can be written to
        /// the FITS headers of the file name</param>
        /// <returns>Filename to write to</returns>
        string GetFilename(FrameInfo frameInfo = null, bool createDir = true);
        string GetDisplayTarget();
        void DeleteOutput();
        /// <summary>
        /// Some filename providers can create several subfiles, so this
        /// returns the expanded format from the base filename for the
        /// capture settings
        /// </summary>
        /// <returns>Filename for the capture settings</returns>
        string GetCaptureSettingsFileName();
        /// <summary>
        /// TargetObjectName is read-only here, because the factory fixes the target name when it
        /// creates the provider.
        /// </summary>
        string TargetObjectName { get; }
        string GetLastOutputFilename();
        void OnCaptureComplete();
        FilenameParameters ParameterSet { get; }
        string Extension { get; }
        /// <summary>
        /// IsNull lets callers test the provider itself rather than comparing the reference with
        /// null.
        /// </summary>
        bool IsNull { get; }
        string Dump();
        /// <summary>
        /// The registered action receives an IFileNameProvider when it runs.
        /// </summary>
        void CallWhenGenerated(Action<IFileNameProvider> action);
        /// <summary>
        /// ResetDirectoryName is separate from Initialize, so the directory can be reset without
        /// changing the mode or extension.
        /// </summary>
        void ResetDirectoryName();
    }
}
