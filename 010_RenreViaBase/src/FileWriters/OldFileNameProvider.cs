/*
 * Builds output paths for captured frames from a base folder, a sanitized target name, the capture
 * date and time, and folder-organization settings, in single-file or numbered-sequence mode.
 * Initialize sets the mode and extension and must run before names are requested. Each name
 * request goes through MakeFileName, which bumps FrameCount. The result is recorded as the last
 * file name, used for display, deletion, the capture-settings name and the end-of-capture rename.
 * The first MakeBaseName call fixes the start time, so later folder names in the capture match the
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
    public class OldFileNameProvider : FileNameProviderBase
    {
        private readonly string _baseDir;
        private readonly FileNameSettings _settings;
        /// <summary>
        /// When set by SetDateTime, replaces the current clock in every UTC time lookup.
        /// </summary>
        private DateTime? _dtOverride;
        /// <summary>
        /// UTC time of the first MakeBaseName call; once set, folder and base names keep using it.
        /// </summary>
        private DateTime? _dtStart;
        private string _extension;
        /// <summary>
        /// Path from the latest name request or successful rename; null until then.
        /// </summary>
        private string _lastFileName;
        private FileNameProviderModes _mode;

        public override string TargetObjectName { get; }

        public static string DefaultObjectName { get { return Resource.DefaultCaptureName; } }

        public static string CaptureSettingsExtension { get { return Resource.FileNameProvider_GetCaptureSettingsFileName__CameraSettings_txt; } }

        public OldFileNameProvider(string baseDir, string objectName, FileNameSettings settings)
        {
            _baseDir = baseDir.Trim();
            _settings = settings;
            TargetObjectName = objectName;
            // A null or empty object name falls back to DefaultObjectName.
            if (String.IsNullOrEmpty(objectName))
                TargetObjectName = DefaultObjectName;
        }

        public override void SetDateTime(DateTime dtLocalTime)
        {
            _dtOverride = dtLocalTime;
        }

        public override void Initialize(FileNameProviderModes mode, string extension)
        {
            // _extension keeps the caller's form for AddExtension, while Extension is stored
            // lowercase with dots trimmed, so '.TIF' becomes 'tif'.
            _extension = extension;
            _mode = mode;
            Extension = extension.ToLower().Trim('.');
        }

        protected override string GetFilenameImpl(FrameInfo frameInfo = null, bool createDir = true)
        {
            var fn = MakeFileName();
            var dir = Path.GetDirectoryName(fn);
            if (!Directory.Exists(dir) & createDir)
            {
                Directory.CreateDirectory(dir);
                Logger.Debug("Generated capture filename '" + fn + "' and created folder '" + dir + "'");
            }

            _lastFileName = fn;

            return _lastFileName;
        }

        private string MakeFileName()
        {
            // Incremented on every call in every mode, so sequence frames are numbered from 1.
            FrameCount++;

            // Note July 2017 - I've changed the UTC vs local filename settings. At the capture stage we now
            // always acquire the UTC time. Applying of UTC or local happens at the FileNameProvider stage.
            // This fixes a bug that showed up if you changed the Settings.UseUtc setting between acquiring 
            // flats and lights.

            if (_mode == FileNameProviderModes.SingleFile)
            {
                // Single-file mode puts the base name plus extension directly in the base folder.
                string fileTitle = AddExtension(MakeBaseName(), _extension);

                return Path.Combine(_baseDir, fileTitle);
            }

            if (_mode == FileNameProviderModes.Sequence)
            {
                string fsString;
                var baseDirPath = GetTargetFolderPath();

                // For file sequences we only need to add the target name if it's not already present
                // as the first token of the foldername - eg where capturing to SESSION_1_20200520T215336Z\M51\M51_0001.fit
                // The previous behaviour was SESSION_1_20200520T215336Z\M51\M51_M51_0001.fit
                var addTargetToFilename = !(baseDirPath.Split('\\').Last().Contains(Sanitize(TargetObjectName)) && !_settings.SubFolderForSequences);
                // The target prefix is dropped only when sub-folders are off and the last folder
                // segment already contains the sanitized target, as with target M51 and a folder
                // named 'M51 2020-05-20T21_53_36Z'.
                var preString = addTargetToFilename ? Sanitize(TargetObjectName) + "_" : "";
                
                // include the time along with the FrameCount if the settings ask for it
                if (_settings.IncludeTimeInSequenceFilename)
                {
                    var dt = GetUtcDateTime();
                    // Use the time is has now according to the setting, not the time when we started capturing.
                    var dtThis = (_settings.UseUtc ? dt : dt.ToLocalTime());
                    // Counts are zero-padded to five digits and the current time, not the start
                    // time, is appended: frame 1 at 21:53:36 UTC gives 'M51_00001 21_53_36Z'
                    // before the extension.
                    fsString = preString + FrameCount.ToString("D5") + " " + Sanitize(GetTimeString(dtThis)) +
                               (_settings.UseUtc ? "Z" : "");
                }
                else
                {
                    // Without the time, an optional WinJupos stamp leads the name, as in
                    // '2020-05-20-2153_6-M51_00001'.
                    fsString = FormatDateTimeForSequenceFileName() + preString + FrameCount.ToString("D5");
                }

                // With sub-folders on, the file goes inside the target folder; otherwise the
                // folder path itself becomes the name prefix, joined by an underscore, so the file
                // sits beside that folder path.
                fsString = AddExtension(fsString, _extension);
                // If user chose sub-folder -> add Base dir, otherwise return the file name only to be added using the old method
                return _settings.SubFolderForSequences ? Path.Combine(baseDirPath, fsString) : (baseDirPath + @"_" + fsString);
            }

            // Unset mode yields an empty name.
            return "";
        }

        private string FormatDateTimeForSequenceFileName()
        {
            if (!_settings.UseWinJuposFilenames)
                return "";
            var dtUtc = GetUtcDateTime();
            return JuposDateTime(dtUtc) + "-";
        }

        /// <summary>
        /// Adds a dot only when missing: ('a', 'tif') and ('a', '.tif') both give 'a.tif'.
        /// </summary>
        private static string AddExtension(string p, string extension)
        {
            return p + (extension.StartsWith(".") ? "" : ".") + extension;
        }

        private string GetTargetFolderPath()
        {
            return Path.Combine(_baseDir, MakeBaseName());
        }

        private string MakeBaseName()
        {
            // The stored start time wins over the clock, so repeated calls in one capture return
            // the same name; it is stored as UTC while dt follows the UseUtc setting.
            var dtUtc = _dtStart ?? GetUtcDateTime();
            // # Store local or UTC version of the current date/time
            var dt = _settings.UseUtc ? dtUtc : dtUtc.ToLocalTime();

            // dt is for generating folder names
            if (_dtStart == null)
                _dtStart = dtUtc;

            // Single-file WinJupos names use the JUPOS layouts instead of GetFormat.
            if (_settings.UseWinJuposFilenames && _mode == FileNameProviderModes.SingleFile)
            {
                return FormatJupos(dtUtc);
            }

            var dds = GetDateString(dt);
            var dts = GetTimeString(dt);

            // Placeholders are target, date and time, with a trailing Z in UTC mode. With
            // organization None and sortable dates, M51 at 2020-05-20 21:53:36 UTC gives 'M51
            // 2020-05-20T21_53_36Z' once colons are sanitized.
            return string.Format(GetFormat(), Sanitize(TargetObjectName), Sanitize(dds), Sanitize(dts) + (_settings.UseUtc ? "Z" : ""));
        }

        private DateTime GetUtcDateTime()
        {
            // An override is converted with ToUniversalTime, so a Local or Unspecified value is
            // treated as local time.
            return _dtOverride?.ToUniversalTime() ?? DateTime.UtcNow;
        }

        private string FormatJupos(DateTime dtUtc)
        {
            var dds = GetDateString(dtUtc);
            var dts = GetTimeString(dtUtc);
            // Hyphens in the target become underscores, and the fourth argument is the JUPOS stamp
            // used by GetJUPOSFormat.
            return string.Format(GetJUPOSFormat(), Sanitize(TargetObjectName).Replace('-', '_'), Sanitize(dds), Sanitize(dts) + (_settings.UseUtc ? "Z" : ""), JuposDateTime(dtUtc));
        }

        private static string JuposDateTime(DateTime dtUtc)
        {
            // Second / 6 packs 0–59 seconds into one digit 0–9, so 2020-05-20 21:53:36 UTC gives
            // '2020-05-20-2153_6'.
            return string.Format("{0:D4}-{1:D2}-{2:D2}-{3:D2}{4:D2}_{5:D1}", dtUtc.Year, dtUtc.Month, dtUtc.Day, dtUtc.Hour, dtUtc.Minute, dtUtc.Second / 6);
        }

        private string GetJUPOSFormat()
        {
            // Only placeholders 0, 1 and 3 appear here; with None, '{3}-{0}' yields
            // '2020-05-20-2153_6-M51'. Unknown settings throw.
            switch (_settings.TopLevelOrganization)
            {
                case FolderOrganization.None:
                case FolderOrganization.NoSubFolders:
                    return "{3}-{0}";
                case FolderOrganization.Date:
                    return _settings.SecondLevelOrganization == FolderOrganization.None ? "{1}\\{3}-{0}" : "{1}\\{0}\\{3}";
                case FolderOrganization.TargetName:
                    return _settings.SecondLevelOrganization == FolderOrganization.None ? "{0}\\{3}" : "{0}\\{1}\\{3}";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string Sanitize(string name)
        {
            // Each invalid path or file-name character, such as ':' or '/' on Windows, becomes
            // '_'.
            foreach (var invalidPathChar in Path.GetInvalidPathChars())
                name = name.Replace(invalidPathChar, '_');

            foreach (var invalidFilenameChars in Path.GetInvalidFileNameChars())
                name = name.Replace(invalidFilenameChars, '_');

            return name;
        }

        private string GetFormat()
        {
            // A large amount of legacy code behaviour is preserved here because some users are fussy
            // about changing their file-structure. Possibly this shouldn't be the case but their is little point
            // in both annoying people unnecessarily and supporting every legacy path in the new file writing code.
            switch (_settings.TopLevelOrganization)
            {
                // An empty format makes the base name empty, so Path.Combine returns the base
                // folder itself and no sub-folder is added.
                case FolderOrganization.NoSubFolders:
                    return "";
                case FolderOrganization.None:
                    return "{0} {1}T{2}";
                case FolderOrganization.Date:
                    return _settings.SecondLevelOrganization == FolderOrganization.None ? "{1}\\{0} {2}" : "{1}\\{0}\\{2}";
                case FolderOrganization.TargetName:
                    return _settings.SecondLevelOrganization == FolderOrganization.None ? "{0}\\{1}T{2}" : "{0}\\{1}\\{2}";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string GetTimeString(DateTime dt)
        {
            // The sortable 's' pattern is yyyy-MM-ddTHH:mm:ss; the part after T is the time, e.g.
            // '21:53:36'.
            var ds = dt.ToString("s");
            var dt_i = ds.IndexOf('T');
            return ds.Substring(dt_i + 1);
        }

        private string GetDateString(DateTime dt)
        {
            if (_settings.UseSortableDates)
            {
                var ds = dt.ToString("s");
                var dt_i = ds.IndexOf('T');
                return ds.Substring(0, dt_i);
            }
            // Otherwise the current culture's short date is used, and separators such as '/' are
            // later sanitized to '_'.
            return dt.ToShortDateString();
        }

        public override string GetDisplayTarget()
        {
            if (FileWriterBase.AllWritingDisabled)
            {
                return "[Evaluating " + LicenseProxy.ProductName + " - No files can be saved]";
            }

            string cap;
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                    cap = _lastFileName;
                    break;
                case FileNameProviderModes.Sequence:
                    // Calling MakeBaseName here also fixes the start time if no file name was
                    // requested yet.
                    cap = Path.Combine(_baseDir, MakeBaseName());
                    break;
                default:
                    cap = "";
                    break;
            }
            return cap;
        }

        public override void DeleteOutput()
        {
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                case FileNameProviderModes.Sequence:
                
                    // examples: https://stackoverflow.com/questions/10237666/check-if-file-is-in-use
                    Utils.SafeDelete(_lastFileName);
                    DeleteCaptureSettingsAndHisto();
                    break;

                case FileNameProviderModes.Unset:
                    break;
            }
        }

        public override string GetLastOutputFilename()
        {
            if (FileWriterBase.AllWritingDisabled)
            {
                return ("[Evaluating " + LicenseProxy.ProductName + " - No files can be saved]");
            }
            return _lastFileName;
        }

        public override void OnCaptureComplete()
        {
            // Only single-file WinJupos captures are renamed, and only when a start time was
            // recorded.
            if (_settings.UseWinJuposFilenames && _mode == FileNameProviderModes.SingleFile)
            {
                // Rename the capture file to set the correct time
                if (_dtStart != null)
                {
                    var dtEnd = DateTime.UtcNow;
                    var utcStart = (DateTime)_dtStart;
                    if (_settings.UseUtc == false)
                        utcStart = utcStart.ToUniversalTime();

                    var ts = dtEnd - utcStart;
                    // Captures longer than one second are renamed to their mid-point: a start at
                    // 21:53:00 and an end at 21:54:00 give 21:53:30, so the stamp ends in '_5'.
                    if (ts.TotalSeconds > 1)
                    {
                        // Make files show the central UTC time
                        var dtFn = utcStart + TimeSpan.FromSeconds(ts.TotalSeconds / 2);

                        var createdFile = _lastFileName;
                        var fileTitle = AddExtension(FormatJupos(dtFn), _extension);
                        var targetFile = Path.Combine(_baseDir, fileTitle);


                        if (targetFile != createdFile)
                        {
                            // SpinUntil retries Move for up to 2000 ms; if that fails, the file
                            // keeps its name and a warning is logged.
                            var res = SpinWait.SpinUntil(() => Move(createdFile, targetFile), 2000);
                            if (!res)
                            {
                                Logger.Warn("Could not rename output file " + createdFile + " => " + targetFile);
                            }
                        }
                    }
                }
            }
        }

        public override string Dump()
        {
            return @"Legacy file name provider";
        }

        public override bool IsNull => false;

        /// <summary>
        /// Returns false on any exception so SpinUntil can retry; success points _lastFileName at
        /// the new path.
        /// </summary>
        private bool Move(string source, string target)
        {
            try
            {
                File.Move(source, target);
                _lastFileName = target;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Capture Settings

        public override string GetCaptureSettingsFileName()
        {
            var fileName = GetCaptureSettingsFileNameImpl();
            if (string.IsNullOrEmpty(fileName)) return fileName;

            var dir = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dir))
            {
                Logger.Debug("Creating directory " + dir + " for the CaptureSettingsFile");
                Directory.CreateDirectory(dir);
            }

            return fileName;
        }

        public int FrameCount { get; private set; }

        private string GetCaptureSettingsFileNameImpl()
        {
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                {
                    var file = MakeBaseName();
                    // Single-file mode appends the settings suffix to the base name as an extra
                    // extension.
                    return Path.Combine(_baseDir, AddExtension(file, Resource.FileNameProvider_GetCaptureSettingsFileName__CameraSettings_txt));
                }
                case FileNameProviderModes.Sequence:
                {
                    // Once a frame file exists, the settings file shares its path with a different
                    // extension.
                    if (!String.IsNullOrEmpty(_lastFileName))
                        return Path.ChangeExtension(_lastFileName, Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt);

                    if (FrameCount == 0)
                    {
                        // Before any frame, the first frame's name is built and FrameCount is
                        // reset to 0, so the first real frame is still numbered 1.
                        var file = MakeFileName();
                        FrameCount = 0;
                        return Path.ChangeExtension(file, Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt).Replace(@"_0001", @"");
                    }
                    // Otherwise the settings file goes in the target folder.
                    return (Path.Combine(GetTargetFolderPath(), Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt));
                }

                default:
                    return "";
            }
        }

        #endregion Capture Settings
    }
}
