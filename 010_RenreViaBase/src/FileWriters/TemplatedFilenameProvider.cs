/*
 * Generates output paths from a template chosen by capture mode. It fills in parameters such as
 * time, exposure, gain and frame index, sanitises each path segment and places the result under
 * the capture folder. Initialize fixes the mode once. GetFilenameImpl then updates the parameters
 * from each frame and keeps every file in the directory of the first generated name until
 * ResetDirectoryName. The last name serves display, deletion and the camera settings file, and
 * OnCaptureComplete may rename a single video file after the capture's mid time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
    public class TemplatedFilenameProvider : FileNameProviderBase
    {
        private readonly string _captureFolder;
        private readonly TemplateSet _templates;
        private FileNameProviderModes _mode;
        /// <summary>
        /// Most recent generated path, used for display, deletion, settings-file naming and the
        /// mid-time rename.
        /// </summary>
        private string _lastFileName;
        /// <summary>
        /// Directory of the first generated name; later files are forced into it.
        /// </summary>
        private string _dirName;
        /// <summary>
        /// UTC time that GetUtc returns in place of the clock once SetDateTime has been called.
        /// </summary>
        private DateTime? _dateTimeOverride;
        public override string Dump()
        {
            return "File names based on " + ParameterSet.Dump();
        }

        public TemplatedFilenameProvider(string captureFolder, TemplateSet templates, FilenameParameters parameterSet)
        {
            _captureFolder = captureFolder;
            _templates = templates;
            ParameterSet = parameterSet;
        }

        public override void SetDateTime(DateTime dtLocalTime)
        {
            _dateTimeOverride = dtLocalTime.ToUniversalTime();
        }

        /// <summary>
        /// Re-initialising is accepted in only three cases, checked in order. The first is the same
        /// mode and extension. The second is Sequence requested while in any mode whose enum value
        /// is above Sequence, with the same extension. The third is Sequence after
        /// LiveStackProcessed, with any extension. In all three the current mode is kept. Any other
        /// call on an initialised provider throws.
        /// </summary>
        public override void Initialize(FileNameProviderModes mode, string extension)
        {
            extension = extension.Trim('.');
            // The log shows the mode held before this call.
            Logger.Verbose(VerboseType.General, () => $"Initializing filename provider to mode {_mode} for extension {extension}");
            if ((mode == _mode) && ((string)ParameterSet[TemplateParameter.Extension] == extension))
            {
                // Match
                return;
            }

            if ((mode == FileNameProviderModes.Sequence) && (_mode > FileNameProviderModes.Sequence) && ((string)ParameterSet[TemplateParameter.Extension] == extension))
            {
                // Switched from stack or raw stack back to sequence
                return;
            }

            if ((_mode == FileNameProviderModes.LiveStackProcessed) && (mode == FileNameProviderModes.Sequence))
            {
                // We changed the processing before sequence writing, but don't actually write it, just change back
                return;
            }
            
            if (_mode != FileNameProviderModes.Unset)
            {
                throw new InvalidOperationException(
                    $"Filename provider has already been initialized to {_mode}, trying to re-initialize to {mode}");
            }
            _mode = mode;
            ParameterSet[TemplateParameter.Extension] = extension;
            switch (mode)
            {
                case FileNameProviderModes.SingleFile:
                case FileNameProviderModes.Sequence:
                case FileNameProviderModes.LiveStack:
                case FileNameProviderModes.LiveStackRaw:
                case FileNameProviderModes.LiveStackProcessed:
                    Extension = extension.ToLower().Trim('.');
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Each call counts one frame and sets the time from the frame's GPS start, else its end
        /// time, else the clock or override. On the very first call, the clock time is set before
        /// that. Exposure is stored divided by 1000. Only the file name of each generated path is
        /// kept and joined to the first directory; a differing generated directory is only logged.
        /// </summary>
        protected override string GetFilenameImpl(FrameInfo frameInfo = null, bool createDir = true)
        {
            if (_mode == FileNameProviderModes.Unset)
            {
                throw new InvalidOperationException("Filename provider has not been initialized");
            }

            if (FrameCount == 0)
            {
                ParameterSet.SetDateTime(GetUtc());
            }

            FrameCount++;
            ParameterSet.SetDateTime(frameInfo?.GPSStartTimeStamp ?? frameInfo?.EndTimeStamp ?? GetUtc());
            if (frameInfo != null)
            {
                ParameterSet[TemplateParameter.Exposure] = frameInfo.ExposureMs / 1000;
                // The cast to object lets ?? fall back to the extended data's gain value.
                ParameterSet[TemplateParameter.Gain] = (object)frameInfo.Gain ?? frameInfo.ExtendedFrameData?.GainValue;
                ParameterSet[TemplateParameter.BlackLevel] = frameInfo.BlackLevel;
                ParameterSet[TemplateParameter.Temperature] = frameInfo.SensorTemp;
            }
            var current = GenerateTemplatedFilename(); 
            if (string.IsNullOrEmpty(_dirName))
            {
                _dirName = Path.GetDirectoryName(current);
            }
            else if (_dirName != Path.GetDirectoryName(current))
            {
                Logger.Warn("Generated filename " + current + " was not in target directory of first filename " + _dirName);
            }
            if (createDir && !Directory.Exists(_dirName))
            {
                Logger.Debug("Creating directory " + _dirName + " for capture files");
                Directory.CreateDirectory(_dirName);
            }

            var fi = new FileInfo(current);
            _lastFileName = Path.Combine(_dirName, fi.Name);
            
            return _lastFileName;
        }

        DateTime GetUtc()
        {
            return _dateTimeOverride ?? DateTime.UtcNow;
        }

        /// <summary>
        /// Index is set after FrameCount was incremented, so the first sequence frame gets index 1.
        /// The leading backslash is trimmed so Path.Combine does not treat the result as rooted and
        /// drop the capture folder. A drive root such as "D:\" keeps its backslash, because "D:"
        /// joined to a relative part means the drive's current directory. The extension gets
        /// exactly one leading dot.
        /// </summary>
        private string GenerateTemplatedFilename()
        {
            var sepString = SelectTemplate();
            if (_mode == FileNameProviderModes.Sequence || _mode == FileNameProviderModes.LiveStackRaw)
            {
                ParameterSet[TemplateParameter.Index] = FrameCount;
            }
            var substitutedPath = TemplateEngine.SubstituteParameters(sepString, ParameterSet, Strict).TrimStart('\\');

            // Sanitize each path bit
            substitutedPath = string.Join("\\", substitutedPath.Split('\\').Select(Sanitize));

            var folder = _captureFolder.TrimEnd('\\');
            if (folder.EndsWith(":"))
            {
                // Path is root of volume, keep the trailing backslash
                folder = _captureFolder;
            }
            return Path.Combine(folder, substitutedPath) + '.' + ParameterSet[TemplateParameter.Extension].ToString().TrimStart('.');
        }

        /// <summary>
        /// One template per mode; Unset or any unknown value throws.
        /// </summary>
        private string SelectTemplate()
        {
            string ret;
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                    ret = _templates.VideoFileTemplate;
                    break;
                case FileNameProviderModes.Sequence:
                    ret = _templates.SequenceTemplate;
                    break;
                case FileNameProviderModes.LiveStack:
                    ret = _templates.LiveStackTemplate;
                    break;
                case FileNameProviderModes.LiveStackRaw:
                    ret = _templates.LiveStackRawTemplate;
                    break;
                case FileNameProviderModes.LiveStackProcessed:
                    ret = _templates.LiveStackProcessedTemplate;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unexpected mode {_mode}");
            }

            return ret;
        }
    
        /// <summary>
        /// Replaces invalid path and file-name characters with underscores, so a segment holding
        /// 12:30 becomes 12_30, then trims surrounding whitespace.
        /// </summary>
        private static string Sanitize(string name)
        {
            foreach(var c in Path.GetInvalidPathChars())
            {
                name = name.Replace(c, '_');
            }
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            return name.Trim();
        }

        /// <summary>
        /// Stack modes show no target, and when all writing is disabled a notice replaces the name.
        /// </summary>
        public override string GetDisplayTarget()
        {
            if (FileWriterBase.AllWritingDisabled)
                return "[Evaluating " + LicenseProxy.ProductName + " - No files can be saved]";
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                case FileNameProviderModes.Sequence:
                    return _lastFileName;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only single-file and sequence output are deleted, and then only the last file plus the
        /// base cleanup of its settings and histogram files; stack modes leave everything in place.
        /// </summary>
        public override void DeleteOutput()
        {
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                case FileNameProviderModes.Sequence:
                    // Delete the last file
                    Utils.SafeDelete(_lastFileName);
                    DeleteCaptureSettingsAndHisto();
                    break;
            }
        }

        /// <summary>
        /// Makes sure the settings file's folder exists; a null or empty name is passed through
        /// without touching the disk.
        /// </summary>
        public override string GetCaptureSettingsFileName()
        {
            var ret = GetCaptureSettingsFileNameImpl();
            if (string.IsNullOrEmpty(ret))
            {
                return ret;
            }
            var folder = Path.GetDirectoryName(ret);
            if (!Directory.Exists(folder))
            {
                Logger.Debug("Creating directory " + folder + " for the CaptureSettingsFile");
                Directory.CreateDirectory(folder);
            }
            return ret;
        }

        /// <summary>
        /// Single-file output always regenerates the name from the current parameters. In the other
        /// modes the settings file sits next to the last written file. Before any frame, it
        /// predicts the first name from the current time, with index 0 for indexed modes. Otherwise
        /// it goes into the folder of a freshly generated name, named by the resource string alone.
        /// </summary>
        private string GetCaptureSettingsFileNameImpl()
        {
            var extension = Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt.TrimStart('.');
            switch (_mode)
            {
                case FileNameProviderModes.SingleFile:
                    return Path.ChangeExtension(GenerateTemplatedFilename(), extension);
                case FileNameProviderModes.Sequence:
                case FileNameProviderModes.LiveStack:
                case FileNameProviderModes.LiveStackProcessed:
                case FileNameProviderModes.LiveStackRaw:
                    if (!string.IsNullOrEmpty(_lastFileName))
                        return Path.ChangeExtension(_lastFileName, Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt);
                    if (FrameCount == 0)
                    {
                        // Hit 'rec' without writing any frames yet. Need to guess
                        // what the first filename will be. To avoid creating a second, throw away,
                        // provider, we set and re-set the frame count around our manipulations.
                        ParameterSet.SetDateTime(GetUtc());
                        
                        var ret = Path.ChangeExtension(GenerateTemplatedFilename(), Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt);
                        FrameCount = 0;

                        return ret;
                    }
                    return Path.Combine(new FileInfo(GenerateTemplatedFilename()).DirectoryName, Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Frames handed out so far; 0 means no frame yet and triggers the first-call time setup.
        /// </summary>
        private int FrameCount { get; set; }

        public override string TargetObjectName
        {
            get
            {
                // A missing or empty target name falls back to the default object name.
                var name = ParameterSet[TemplateParameter.TargetName]?.ToString();
                return string.IsNullOrEmpty(name) ? OldFileNameProvider.DefaultObjectName : name;
            }
        }

        public string FilterName
        {
            get
            {
                return ParameterSet[TemplateParameter.Filter]?.ToString() ?? "";
            }
        }

        /// <summary>
        /// Passed to the template engine with every substitution.
        /// </summary>
        public bool Strict { get; set; }

        public override string GetLastOutputFilename()
        {
            return FileWriterBase.AllWritingDisabled ? "[Evaluating " + LicenseProxy.ProductName + " - No files can be saved]" : _lastFileName;
        }
        /// <summary>
        /// Applies only to single-file output whose template contains :J and which has a DateTime
        /// parameter. If more than a second has passed since that time, the file is renamed to the
        /// name generated for the midpoint: a capture started at T and ended at T+60 s gets T+30 s.
        /// The settings and histogram files follow only when the main rename worked, and nothing
        /// moves if the names are equal.
        /// </summary>
        public override void OnCaptureComplete()
        {
            // Check if we should rename at the end to get mid-time
            var tmplt = SelectTemplate();
            if (tmplt.Contains(":J") && _mode == FileNameProviderModes.SingleFile && ParameterSet.Contains(TemplateParameter.DateTime))
            {
                var endTime = DateTime.UtcNow;
                var startTime = (DateTime) ParameterSet[TemplateParameter.DateTime];
                var intTime = endTime - startTime;
                if (intTime.TotalSeconds > 1)
                {
                    var midTime = startTime + TimeSpan.FromSeconds(intTime.TotalSeconds/2);
                    var current = _lastFileName;
                    ParameterSet.ReSetDateTime(midTime);
                    var midFile = GenerateTemplatedFilename();
                    if (midFile != current)
                    {
                        if (RenameWithRetry(current, midFile))
                        {
                            _lastFileName = midFile;

                            var currentSettings = Path.ChangeExtension(current, OldFileNameProvider.CaptureSettingsExtension);
                            if (File.Exists(currentSettings))
                            {
                                RenameWithRetry(currentSettings, Path.ChangeExtension(midFile, OldFileNameProvider.CaptureSettingsExtension));
                            }
                            var currentHist = Path.ChangeExtension(current, ".histogram.csv");
                            if (File.Exists(currentHist))
                            {
                                RenameWithRetry(currentHist, Path.ChangeExtension(midFile, ".histogram.csv"));
                            }
                        }
                        else
                        {
                            Logger.Warn("Could not rename output file "+current+" => "+ midFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls Move for up to 2000 ms, and each failed attempt sleeps 100 ms, so about 20
        /// attempts fit. File.Move fails while the target exists or the source is held open. The
        /// exception is discarded and false is returned when time runs out.
        /// </summary>
        private bool RenameWithRetry(string createdFile, string filePath)
        {
            return SpinWait.SpinUntil(() => Move(createdFile, filePath), 2000);
        }
        private bool Move(string source, string target)
        {
            try
            {
                File.Move(source, target);
                return true;
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                return false;
            }
        }

        public override bool IsNull => false;

        /// <summary>
        /// Clears the fixed directory, so the next generated name sets a new one.
        /// </summary>
        public override void ResetDirectoryName()
        {
            _dirName = null;
        }
    }
}
