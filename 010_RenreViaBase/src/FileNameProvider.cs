/*
 * Builds output paths for a capture under a base directory. Single-file mode names one file from
 * the object name and a start timestamp; sequence mode writes numbered files into a folder with
 * that name. Initialize must set the mode and extension before any name is asked for. The
 * timestamp is fixed on first use, so every name, display target and settings path from one
 * instance agrees. The folder it creates and the last file name are remembered so DeleteOutput can
 * remove them.
 */
using System;
using System.IO;
using RenreVia.Properties;

namespace RenreVia.Base
{
	public class FileNameProvider
	{
		private readonly string _baseDir;

		private readonly string _objectName;

		private int _count;

		/// <summary>
		/// Set only when this instance created the folder, so DeleteOutput never removes a folder
		/// that already existed.
		/// </summary>
		private string _createdDirectory;

		private DateTime? _dt;

		private string _extension;

		private string _lastFileName;

		private FileNameProviderModes _mode;

		public FileNameProvider(string baseDir, string objectName)
		{
			_baseDir = baseDir;
			_objectName = objectName;
		}

		public void Initialize(FileNameProviderModes mode, string extension)
		{
			_extension = extension;
			_mode = mode;
		}

		public string GetFilename()
		{
			_lastFileName = MakeFileName();
			return _lastFileName;
		}

		private string MakeFileName()
		{
			if (_mode == FileNameProviderModes.SingleFile)
			{
				var str = AddExtension(MakeBaseName(), _extension);
				return Path.Combine(_baseDir, str);
			}
			if (_mode == FileNameProviderModes.Sequence)
			{
				// Pre-increment makes the first sequence file 0001, then 0002. With the extension
				// "fits" or ".fits" the first name is 0001.fits.
				_count++;
				var str1 = _count.ToString("D4");
				str1 = AddExtension(str1, _extension);
				return Path.Combine(GetTargetFolderPath(), str1);
			}
			return "";
		}

		private static string AddExtension(string target, string extension)
		{
			// Adds the dot only when it is missing, so "fits" and ".fits" both give name.fits.
			return target + (extension.StartsWith(".") ? "" : ".") + extension;
		}

		private string GetTargetFolderPath()
		{
			var str = Path.Combine(_baseDir, MakeBaseName());
			if (!Directory.Exists(str))
			{
				_createdDirectory = str;
				Directory.CreateDirectory(str);
			}
			return str;
		}

		private string MakeBaseName()
		{
			if (!_dt.HasValue)
			{
				_dt = DateTime.Now;
			}
			if (Settings.Default.UseUTCInCaptureFileNames)
			{
				_dt = _dt.Value.ToUniversalTime();
			}
			// The timestamp's culture-dependent string form can hold characters that are not
			// allowed in paths or file names; each such character becomes an underscore.
			var str = _objectName + ' ' + _dt.Value;
			foreach (var invalidPathChar in Path.GetInvalidPathChars())
			{
				str = str.Replace(invalidPathChar, '_');
			}
			foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
			{
				str = str.Replace(invalidFileNameChar, '_');
			}
			return str;
		}

		public string GetDisplayTarget()
		{
			switch (_mode)
			{
				case FileNameProviderModes.Sequence:
					{
						return Path.Combine(_baseDir, MakeBaseName());
					}
				case FileNameProviderModes.SingleFile:
					{
						return Path.Combine(_baseDir, AddExtension(MakeBaseName(), _extension));
					}
			}
			return "";
		}

		public void DeleteOutput()
		{
			switch (_mode)
			{
				case FileNameProviderModes.Sequence:
					{
						if (!string.IsNullOrEmpty(_createdDirectory) && Directory.Exists(_createdDirectory))
						{
							// The recursive delete also removes the settings file, which sequence
							// mode places inside this folder.
							Directory.Delete(_createdDirectory, true);
							return;
						}
						break;
					}
				case FileNameProviderModes.SingleFile:
					{
						if (!String.IsNullOrEmpty(_lastFileName) && File.Exists(_lastFileName))
						{
							File.Delete(_lastFileName);
						}
						if (File.Exists(GetCaptureSettingsFileName()))
						{
							File.Delete(GetCaptureSettingsFileName());
							return;
						}
						break;
					}
			}
		}

		public string GetCaptureSettingsFileName()
		{
			string captureSettingsFileName;
			switch (_mode)
			{
				case FileNameProviderModes.Sequence:
					{
						captureSettingsFileName = Path.Combine(GetTargetFolderPath(), Resource.FileNameProvider_GetCaptureSettingsFileName_CameraSettings_txt);
						break;
					}
				case FileNameProviderModes.SingleFile:
					{
						captureSettingsFileName = Path.Combine(_baseDir, AddExtension(MakeBaseName(), Resource.FileNameProvider_GetCaptureSettingsFileName__CameraSettings_txt));
						break;
					}
				default:
					{
						return "";
					}
			}
			return captureSettingsFileName;
		}
	}
}
