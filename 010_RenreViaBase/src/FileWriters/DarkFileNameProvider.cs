/*
 * Builds folder and file names for dark frames under a root folder, one folder level per camera
 * setting, and finds the deepest existing folder for browsing.
 */
using System;
using System.IO;
using System.Text;

namespace RenreVia.Base.FileWriters
{
    public class DarkFileNameProvider
    {
        /// <summary>
        /// The path takes the form root\darks\camera\colour@resolution\, then optional binning,
        /// exposure and gain levels, each ending in a backslash. Binning is skipped when empty, "1"
        /// or "1x1". An exposure above 1000 ms is shown in seconds with one decimal, otherwise in
        /// ms with none, using the current culture: 2500 gives "2.5s" and 1000 gives "1000ms".
        /// </summary>
        public static string GetFolderFor(string rootFolder, string cameraName, string colourSpace, string resolution, string binning, double? exposureMs, string gain)
        {
            var ret = new StringBuilder();
            ret.AppendFormat("{0}\\darks\\", rootFolder);
            ret.AppendFormat("{0}\\", cameraName);
            ret.AppendFormat("{0}@{1}\\", colourSpace, resolution);
            if (!string.IsNullOrEmpty(binning) && binning!="1" && binning!="1x1")
            {
                ret.Append(binning + "\\");
            }
            if (exposureMs != null)
                ret.AppendFormat("{0}{1}\\", (exposureMs > 1000 ? exposureMs.Value / 1000.0 : exposureMs.Value).ToString("F"
                    + ((exposureMs > 1000) ? "1" : "0")), (exposureMs > 1000) ? "s" : "ms");
            if (gain != null)
                ret.AppendFormat("gain_{0}\\", gain);
            return ret.ToString();
        }

        /// <summary>
        /// Walks up from the full dark path until a folder exists, so browsing opens as deep as
        /// possible; it returns null when no ancestor exists.
        /// </summary>
        public static string GetDarkBrowseFolder(string rootFolder, string cameraName, string colourSpace, string resolution, string binning, double? exposureMs, string gain)
        {
            var dirInfo = new DirectoryInfo(GetFolderFor(rootFolder, cameraName, colourSpace, resolution, binning, exposureMs, gain));
            while (dirInfo != null && !dirInfo.Exists)
                dirInfo = dirInfo.Parent;
            if (dirInfo == null)
                return null;
            return dirInfo.FullName;
        }

        /// <summary>
        /// Creates the folder and returns a base name such as dark_50_frames_-10.0C_ followed by
        /// the UTC sortable time, with no extension. The colons of the time are invalid in file
        /// names and become underscores. The folder and the file part are sanitised separately
        /// because backslashes are valid only in the folder part.
        /// </summary>
        public static string GetBaseFilenameFor(int frameCount, string rootFolder, string cameraName, string colourSpace, string resolution, string binning, double? exposureMs, string gain, double? sensorTemp)
        {
            var topLevelFolder = GetFolderFor(rootFolder, cameraName, colourSpace, resolution, binning, exposureMs, gain);
            var tempBit = sensorTemp.HasValue ? $"_{sensorTemp:F1}C" : "";
            var filename = $"dark_{frameCount}_frames{tempBit}_{DateTime.UtcNow:s}";
            Directory.CreateDirectory(topLevelFolder);
            return Path.Combine(SanitizePath(topLevelFolder), SanitizeFilename(filename));
        }

        private static string SanitizeFilename(string filename)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(c, '_');
            }

            return filename;
        }
        private static string SanitizePath(string folderName)
        {
            foreach (var c in Path.GetInvalidPathChars())
            {
                folderName = folderName.Replace(c, '_');
            }

            return folderName;
        }
    }
}
