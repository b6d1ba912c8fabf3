/*
 * Turns the user's naming options into two path templates, one for video files and one for image
 * sequences. Templates use placeholders such as {TargetName}, {Date} or {Index}, with format
 * suffixes after a colon. The folder part comes from BuildFolderTemplate, and the date format
 * suffixes come from the sortable and UTC flags. Each file template picks a date or time
 * placeholder depending on whether a date or target folder already holds that information.
 */
using System;
using System.Text;
using RenreVia.Properties;

namespace RenreVia.Base.FileWriters
{
	public class FileNameSettings
	{
		
		public bool AppendFilterNameToFilename { get; set; }
		public bool UseUtc { get; set; } = true;

		public bool UseSortableDates { get; set; } = true;

		public bool UseWinJuposFilenames { get; set; }  = false;

		public FolderOrganization TopLevelOrganization { get; set; } = FolderOrganization.None;

		public FolderOrganization SecondLevelOrganization { get; set; } = FolderOrganization.None;

		public bool IncludeTimeInSequenceFilename { get; set; } = false;

		public bool SubFolderForSequences { get; set;  } = true;

		public FileNameSettings() { }
		/// <summary>
		/// Leaves IncludeTimeInSequenceFilename and SubFolderForSequences at their defaults, false
		/// and true.
		/// </summary>
		public FileNameSettings(bool useUtc = true, bool useSortableDates = true, bool useWinJuposFilenames = false, FolderOrganization topLevelOrganization = FolderOrganization.None, FolderOrganization secondLevelOrganization = FolderOrganization.None, bool appendFilterNameToFilename=false)
		{
			UseUtc = useUtc;
			TopLevelOrganization = topLevelOrganization;
			SecondLevelOrganization = secondLevelOrganization;
			UseSortableDates = useSortableDates;
			UseWinJuposFilenames = useWinJuposFilenames;
			AppendFilterNameToFilename = appendFilterNameToFilename;
		}

		/// <summary>
		/// With UseSubFolders off, both levels become None whatever organization values are stored.
		/// </summary>
		public FileNameSettings(Settings settings) : this(settings.UseUTCInCaptureFileNames, settings.UseSortableDates,
			settings.WinJUPOSNaming,
			settings.UseSubFolders ? settings.TopLevelOrganization : FolderOrganization.None,
			settings.UseSubFolders ? settings.SecondLevelOrganization : FolderOrganization.None,
			settings.AppendFilterNameToFileName)
		{
			IncludeTimeInSequenceFilename = settings.TimeInSequenceFilenames;
			SubFolderForSequences = settings.CreateSubfolderForSequence;
		}

		public TemplateSet BuildTemplateSet()
		{
			var result = new TemplateSet()
			{
				SequenceTemplate = BuildSequenceTemplate(),
				VideoFileTemplate = BuildVideoTemplate()
			};

			result.Verify();
			return result;
		}

		/// <summary>
		/// With a target folder, the target name is left out of the file name; with a date folder,
		/// only the time is kept. E.g. no folders with both flags set gives "{TargetName}
		/// {DateTime:SZ}".
		/// </summary>
		private string BuildVideoTemplate()
		{
			string fileName;
			var useDate = TopLevelOrganization == FolderOrganization.Date || SecondLevelOrganization == FolderOrganization.Date;
			var useTarget = TopLevelOrganization == FolderOrganization.TargetName || SecondLevelOrganization == FolderOrganization.TargetName;
			if (useTarget)
			{
				fileName = useDate
					? "{Time" + TSuffix + "}"
					: "{DateTime" + DTSuffix + "}";
			}
			else
			{
				fileName =  useDate ?
								   "{TargetName} {Time" + TSuffix + "}"
							   : "{TargetName} {DateTime" + DTSuffix + "}";

			}

			// WinJUPOS naming replaces the name built above and drops the date format suffix; the
			// filter suffix is still added after it.
			if (UseWinJuposFilenames)
			{
				fileName = useTarget ? "{DateTime:J}" : "{DateTime:J}-{TargetName}";
			}

			if (AppendFilterNameToFilename)
				fileName += "_{Filter}";

			return BuildFolderTemplate() + "\\" + fileName;
		}

		/// <summary>
		/// "S" stands for sortable and "Z" for UTC, joined after a colon: both flags give ":SZ",
		/// neither gives "".
		/// </summary>
		private string DTSuffix
		{
			get
			{
				var dtString = GetDateTimeFormat();
				if (string.IsNullOrEmpty(dtString))
					return "";
				return ":" + dtString;
			}
		}

		/// <summary>
		/// The sortable marker is dropped for time-only placeholders: ":SZ" becomes ":Z", and ":S"
		/// becomes "".
		/// </summary>
		private string TSuffix
		{
			get
			{
				var dtString = DTSuffix;
				return dtString == ":S" ? "" : dtString.Replace("S", "");
			}
		}

		private string GetDateTimeFormat()
		{
			var sb = new StringBuilder();
			if (UseSortableDates)
				sb.Append("S");
			if (UseUtc)
				sb.Append("Z");
			return sb.ToString();
		}

		/// <summary>
		/// The second level is used only under a Date or TargetName top level. There, a
		/// NoSubFolders second level throws ArgumentOutOfRangeException, as does any unknown top
		/// level.
		/// </summary>
		private string BuildFolderTemplate()
		{
			var sb = new StringBuilder();
			switch (TopLevelOrganization)
			{
				case FolderOrganization.Date:
					sb.Append("{Date" + DTSuffix + "}\\");
					break;
				case FolderOrganization.TargetName:
					sb.Append("{TargetName}\\");
					break;
				case FolderOrganization.None:
				case FolderOrganization.NoSubFolders:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			if (TopLevelOrganization == FolderOrganization.Date ||
			    TopLevelOrganization == FolderOrganization.TargetName)
				switch (SecondLevelOrganization)
				{
					case FolderOrganization.None:
						break;
					case FolderOrganization.Date:
						sb.Append("{Date" + DTSuffix + "}");
						break;
					case FolderOrganization.TargetName:
						sb.Append("{TargetName}");
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

			return sb.ToString();
		}

		/// <summary>
		/// Sequence frames are named from the index, optionally followed by the frame time, with a
		/// prefix built the same way as the video name.
		/// </summary>
		private string BuildSequenceTemplate()
		{
			var fileName = AppendFilterNameToFilename ? "_{Filter}" : "";
			string prefix;
			var useDate = TopLevelOrganization == FolderOrganization.Date || SecondLevelOrganization == FolderOrganization.Date;
			var useTarget = TopLevelOrganization == FolderOrganization.TargetName || SecondLevelOrganization == FolderOrganization.TargetName;
			if (useTarget)
			{
				prefix = useDate
					? "{Time" + TSuffix + "}"
					: "{DateTime" + DTSuffix + "}";
			}
			else
			{
					prefix =
						useDate ? "{TargetName} {Time" + TSuffix + "}" : "{TargetName} {DateTime" + DTSuffix + "}";

			}

			// In the WinJUPOS branch, the filter suffix is added only when frames are not in a
			// per-sequence subfolder.
			if (UseWinJuposFilenames && !IncludeTimeInSequenceFilename)
			{
				return CreateSubFolderForSequence() ?
						BuildFolderTemplate() + "\\" + prefix + "\\{FrameTime:J}-{TargetName}_{Index}" :

								BuildFolderTemplate() + "\\" + "{FrameTime:J}-{TargetName}_{Index}"+fileName;
			}
			var frameFileName = "{Index}";
			if (IncludeTimeInSequenceFilename)
				frameFileName += " {FrameTime" + TSuffix + "}";

			// With subfolders, the prefix names the folder and each frame gets "{TargetName}_"
			// before its index.
			if (CreateSubFolderForSequence())
				return BuildFolderTemplate() + "\\" + prefix + "\\{TargetName}_" + frameFileName + fileName;

			// Without subfolders, the prefix goes before the index, and {TargetName} is added only
			// when the prefix lacks it. Prefix "{TargetName} {DateTime:SZ}" gives "{TargetName}
			// {DateTime:SZ}_{Index}". NoSubFolders empties the prefix and gives
			// "{TargetName}_{Index}".
			if (TopLevelOrganization == FolderOrganization.NoSubFolders)
				prefix = "";
			useTarget = prefix.Contains("{TargetName}");
			if (!string.IsNullOrEmpty(prefix))
				prefix += "_";
			return BuildFolderTemplate() + "\\" + prefix + (useTarget ? "" : "{TargetName}_") + frameFileName +
			       fileName;
		}

		/// <summary>
		/// Per-sequence folders are never made when the top level is NoSubFolders.
		/// </summary>
		private bool CreateSubFolderForSequence()
		{
			return SubFolderForSequences && !(TopLevelOrganization == FolderOrganization.NoSubFolders);
		}
	}

	
}
