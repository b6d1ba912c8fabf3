/*
 * Returns one fixed absolute output path for every request, so time stamps, templates and frame
 * data play no part in naming.
 */
using System;
using System.IO;

namespace RenreVia.Base.FileWriters
{
    public class ExactFileNameProvider : FileNameProviderBase
    {
        private readonly string _filePath;
        /// <summary>
        /// Rejects relative paths after sanitising, and takes Extension from the path with its
        /// leading dot.
        /// </summary>
        public ExactFileNameProvider(string filePath)
        {
            filePath = filePath.SanitizeFilePath();
            if (!Path.IsPathRooted(filePath))
            {
                throw new ArgumentException("Path must be an absolute path", filePath);
            }

            _filePath = filePath;

            //Verify file has proper extension
            Extension = new FileInfo(_filePath).Extension;
        }

        public override void SetDateTime(DateTime dtLocalTime)
        {
            // Not used, fixed name
        }

        /// <summary>
        /// Compares the writer's extension with the path's, ignoring dots and case, so "avi"
        /// matches a path ending ".AVI"; the extension is then stored in lowercase without the dot.
        /// </summary>
        public override void Initialize(FileNameProviderModes mode, string extension)
        {
            if (extension.Trim('.').ToLower() != new FileInfo(_filePath).Extension.Trim('.').ToLower())
            {
                throw new ArgumentException("Extension of output format doesn't match file name chosen", nameof(extension));
            }

            Extension = extension.ToLower().Trim('.');
        }

        /// <summary>
        /// Creates a missing parent folder on request, counts each call in FrameCount and returns
        /// the same path every time.
        /// </summary>
        protected override string GetFilenameImpl(FrameInfo frameInfo = null, bool createDir = true)
        {
            var fi = new FileInfo(_filePath);
            if (fi.Directory?.Exists == false && createDir)
            {
                fi.Directory.Create();
            }
            FrameCount++;
            return _filePath;
        }

        public override string GetDisplayTarget()
        {
            return _filePath;
        }

        public override void DeleteOutput()
        {
            Utils.SafeDelete(_filePath);
            DeleteCaptureSettingsAndHisto();
        }

        /// <summary>
        /// The settings name is the full output path with the resource suffix appended, so the
        /// output's own extension stays inside it.
        /// </summary>
        public override string GetCaptureSettingsFileName()
        {
            return _filePath + Resource.FileNameProvider_GetCaptureSettingsFileName__CameraSettings_txt;
        }

        public override string TargetObjectName => null;

        public int FrameCount { get; private set; }

        public override string GetLastOutputFilename()
        {
            return _filePath;
        }

        public override void OnCaptureComplete()
        {
            // Do nothing
        }

        public override string Dump()
        {
            return "Exact filename provider for " + _filePath;
        }

        /// <summary>
        /// True only for a path whose extension is nul.
        /// </summary>
        public override bool IsNull => Extension?.Trim('.') == "nul";
    }
}
