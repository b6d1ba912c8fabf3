/*
 * Writes captured frames into a single ADV video file through an AdvRecorder. On the first frame,
 * BeforeWriteFirstFrame sets up the file. It fills in the metadata, image layout and Bayer
 * pattern, defines the status-section tags, then starts the file. Each later WriteFrameImpl call
 * packs that frame's status values in the same tag order and adds its pixel data. The list of
 * extra tag names links the two: a tag's position in it is its slot in every frame's
 * AdditionalStatusTags array. Compression starts on and is switched off after five frames if too
 * many writes ran slower than their exposures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Adv;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.FileWriters
{
	/// <summary>
	/// Describes the ADV format to writer selection: video output, write-only, single-plane data.
	/// </summary>
	public class AdvFileWriterInfo : IFileWriterInfo
	{
		public bool IsVideo => true;

		/// <summary>
		/// Only the plane count is checked. One colour plane (mono or Bayer) is Optimal whatever
		/// the colour space or bit depth, and any other count, such as 3 for RGB, is NotSupported.
		/// </summary>
		public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement,
			int significantBitDepth, int colourPlanes)
		{
			if (colourPlanes != 1)
				return ColourSpaceSupportLevel.NotSupported;
			
			return ColourSpaceSupportLevel.Optimal;
		}
		public string Description => "ADV files (*.adv)";
		public string Extension => "adv";

		public Type GetWriterType()
		{
			return typeof(AdvFileWriter);
		}

		/// <summary>
		/// Reading is never offered: no extension is readable and the readable list is empty.
		/// </summary>
		public bool CanReadExtension(string extension)
		{
			return false;
		}

		public IEnumerable<string> GetReadableExtensions()
		{
			return new List<string>();
		}
	}

	public class AdvFileWriter : FileWriterWithRichHeaders
	{
		public AdvFileWriter() : base(new AdvFileWriterInfo())
		{
		}

		private Adv.AdvRecorder _recorder;
		readonly PersistedBool _expandToSixteenBits = new PersistedBool("FitsWriting.StretchTo16Bits", true);

		/// <summary>
		/// Counts frames whose write took longer than their exposure; it is read at the fifth
		/// written frame.
		/// </summary>
		private int _tooSlow = 0;

		/// <summary>
		/// Names of the status tags defined for the file, in definition order. A name's index here
		/// is the slot its value takes in each frame's AdditionalStatusTags, so the list must not
		/// be reordered once the file has started.
		/// </summary>
		private readonly List<string> _extraTagNames = new List<string>();
		/// <summary>
		/// Runs once, before the first frame. Image size, bit depth and the tag list set here stay
		/// fixed for the whole file, so later frames must match them.
		/// </summary>
		protected override void BeforeWriteFirstFrame(FrameInfo frameInfo)
		{
			_recorder = new AdvRecorder()
			{
				FileMetaData = { RecorderSoftwareName = "RenreVia" ,
					RecorderSoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
					RecorderHardwareName = "",
					CameraModel = string.IsNullOrEmpty(frameInfo.CameraName) ?  "Missing Camera Name" : frameInfo.CameraName,
					CameraSensorInfo = $"ADC bit depth : {frameInfo.EffectiveBitDepth}",
					BinningX = frameInfo.XBinning,
					BinningY = frameInfo.YBinning
				}
			};
			if (frameInfo.PixelSize != null)
			{
				// Effective pixel size is the sensor pixel size scaled by binning, e.g. a width of
				// 3.76 with XBinning 2 gives 7.52.
				_recorder.FileMetaData.EffectivePixelSizeX = frameInfo.PixelSize.Value.Width * frameInfo.XBinning;
				_recorder.FileMetaData.EffectivePixelSizeY = frameInfo.PixelSize.Value.Height * frameInfo.YBinning;
			}

			if (frameInfo.ExtendedFrameData.RA.HasValue)
			{
				_recorder.FileMetaData.RAHours = frameInfo.ExtendedFrameData.RA.Value;
				// DEC is copied as is, and only when RA has a value.
				_recorder.FileMetaData.DEDeg = frameInfo.ExtendedFrameData.DEC;
			}

			// The target name from the filename template is used first, when the template has one.
			if (FileNameProvider is TemplatedFilenameProvider tfp &&
			    tfp.ParameterSet.Contains(TemplateParameter.TargetName))
			{
				_recorder.FileMetaData.ObjectName = tfp.ParameterSet[TemplateParameter.TargetName]?.ToString();
			}

			// Set after the template name, so a target in the extended frame data overrides it.
			if (frameInfo.ExtendedFrameData.Target != null)
			{
				_recorder.FileMetaData.ObjectName = frameInfo.ExtendedFrameData.Target;
			}

			if (frameInfo.ExtendedFrameData.ObsLat.HasValue)
			{
				// Altitude falls back to 0 when there is no GPS info. ObsLong must have a value
				// whenever ObsLat does, or .Value throws.
				var alt = frameInfo.ExtendedFrameData.GPSInfo?.Altitude ?? 0;
				_recorder.LocationData.SetLocation(frameInfo.ExtendedFrameData.ObsLong.Value, frameInfo.ExtendedFrameData.ObsLat.Value, alt);
			}
            // The casts narrow silently: a width or height above 65535, or a bit depth above 255,
            // wraps.
            _recorder.ImageConfig.SetImageParameters((ushort) frameInfo.Width, (ushort) frameInfo.Height, (byte) frameInfo.BitDepth);
			_recorder.StatusSectionConfig.RecordGain= true;
			_recorder.StatusSectionConfig.RecordSystemTime= true;
			_recorder.StatusSectionConfig.RecordCameraOffset= true;
			_recorder.StatusSectionConfig.RecordShutter= true;
            // Fix status and camera frame id are defined only when the first frame carries GPS
            // info.
            if (frameInfo.ExtendedFrameData.GPSInfo != null)
			{
				_recorder.StatusSectionConfig.RecordFixStatus= true;
				_recorder.StatusSectionConfig.RecordVideoCameraFrameId = true;
            }

            // Throws for Bayer_Unknown or any unmapped colour space, which aborts before the file
            // is created.
            _recorder.ImageConfig.SetBayerPattern(ConvertPattern(frameInfo.ColourSpaceId));

            // Each header gets a typed tag when its value type maps to one. It also gets a
            // separate string tag ending in "_comment" when its comment is non-empty. E.g. header
            // "Focus" with an int value and comment "mm" defines "Focus" as Int32, then
            // "Focus_comment" as string.
            foreach (var value in GetFrameHeaderData(frameInfo))
			{
				var tagName = value.Key;
				var tagType = GetTagType(value.Value.Item1);


				// Values with no tag type (GetTagType returns null) get no value tag, though their
				// comment tag is still defined.
				if (tagType.HasValue)
				{
					_extraTagNames.Add(tagName);

					_recorder.StatusSectionConfig.AddDefineTag(tagName, tagType.Value);
				}

				if (!string.IsNullOrEmpty(value.Value.Item2))
				{
					tagName += "_comment";
					_extraTagNames.Add(tagName);
					_recorder.StatusSectionConfig.AddDefineTag(tagName, Adv2TagType.TypeString);
				}
			}
            var fileName = FileNameProvider.GetFilename(frameInfo, createDir:true);
            // On failure the recorder is cleared so FinishImpl does nothing, and the exception is
            // passed on to the caller.
            try
            {
                _recorder.StartRecordingNewFile (fileName,
					frameInfo.ExtendedFrameData.GPSInfo != null ? 1000 : 1000000000, true);
			}
			catch (Exception x)
			{
				Logger.Error(x, "Starting ADV recorder");
				_recorder = null;
				throw;
			}
		}

		/// <summary>
		/// Each value is a pair of the tag value and its comment. It is called both when tags are
		/// defined and for every frame. Keys missing from a later frame leave their slot null, and
		/// keys new in a later frame are ignored. Add throws ArgumentException if the extracted
		/// headers already hold "SensorTemp".
		/// </summary>
		private Dictionary<string, (object,string)> GetFrameHeaderData(FrameInfo frameInfo)
		{
			var headers = ExtractHeadersFrom(frameInfo.ExtendedFrameData).ToDictionary(x => x.Key, x => x.Value);
			if (frameInfo.SensorTemp.HasValue)
			{
				headers.Add("SensorTemp", (frameInfo.SensorTemp.Value, ""));
			}

			return headers;

		}
		

		/// <summary>
		/// Maps a header value's runtime type to a tag type. Unsigned types go to the next wider
		/// signed type (UInt16 to Int32, UInt32 to Int64) so their full range fits. Null, strings
		/// and dates become strings. Any other type gives null, meaning no value tag.
		/// </summary>
		private Adv2TagType? GetTagType(object value)
		{
			switch (value)
			{
				case null:
					return Adv2TagType.TypeString;
				case Byte _:
				case bool _:
					return Adv2TagType.TypeUInt8;
				case Int16 _:
					return Adv2TagType.TypeInt16;
				case Int32 _:
				case UInt16 _:
					return Adv2TagType.TypeInt32;
				case Int64 _:
				case UInt32 _:
					return Adv2TagType.TypeInt64;
				case float _:
				case double _:
					return Adv2TagType.TypeDouble;
				case DateTime _:
				case string _:
					return Adv2TagType.TypeString;
				default:
					return default;
			}
		}

		/// <summary>
		/// Converts a header value into the form stored in its tag slot. Null becomes an empty
		/// string, a DateTime its round-trip "O" text, and a bool a byte of 1 or 0. Unsigned values
		/// are widened as in GetTagType. Unlisted types give null.
		/// </summary>
		private object GetTagValue(object value)
		{
			switch (value)
			{
				case null:
					return string.Empty;
				case DateTime time:
					return time.ToString("O");
				case string s:
					return s;
				case Byte b:
					return b;
				case bool b1:
					return (byte)(b1 ? 1 : 0);
				case Int16 i16:
					return i16;
				case Int32 i32:
					return i32;
				case UInt16 u16:
					return (Int32) u16;
				case Int64 i64:
					return i64;
				case UInt32 u32:
					return (Int64) u32;
				case float f32:
					return f32;
				case double f64:
					return (float)f64;
				default:
					return null;
			}
		}

		private BayerPattern ConvertPattern(ColourSpaceId frameInfoColourSpaceId)
		{
			switch (frameInfoColourSpaceId)
			{
				case ColourSpaceId.Mono:
					return BayerPattern.BayerPatternMono;
				case ColourSpaceId.RGB:
					return BayerPattern.All;
				case ColourSpaceId.Bayer_RGGB:
					return BayerPattern.BayerPatternRGGB;
				case ColourSpaceId.Bayer_GRBG:
					return BayerPattern.BayerPatternGRBG;
				case ColourSpaceId.Bayer_GBRG:
					return BayerPattern.BayerPatternGBRG;
				case ColourSpaceId.Bayer_BGGR:
					return BayerPattern.BayerPatternBGGR;
				case ColourSpaceId.Bayer_Unknown:
				default:
					// Bayer_Unknown has no matching pattern and is rejected along with any
					// unlisted value.
					throw new ArgumentOutOfRangeException(nameof(frameInfoColourSpaceId), frameInfoColourSpaceId, null);
			}
		}
		/// <summary>
		/// Writes one frame and disposes the frame reference when done, even if writing throws.
		/// Status values are gathered first. The pixels are then added as 8-bit bytes when BitDepth
		/// is 8, and as native 16-bit ushorts for any other depth.
		/// </summary>
		protected override void WriteFrameImpl(FrameReference frameReference)
		{
			using (frameReference)
			{
				var info = new AdvRecorder.AdvStatusEntry();
				var frame = frameReference.Frame;
				var frameInfo = frame.Info;
				info.Gain = (float)(frameInfo.Gain ?? 0);
				// Exposure is stored in seconds, so 250 ms gives 0.25; missing values become 0.
				info.Shutter =  (float)(frameInfo.ExposureMs ?? 0) / 1000;
				info.SystemTime = AdvTimeStamp.FromDateTime(frameInfo.EndTimeStamp);
				info.CameraOffset= (float)(frameInfo.BlackLevel ?? 0);
				if (frameInfo.ExtendedFrameData.GPSInfo is var gpsInfo && gpsInfo != null)
				{
					info.FixStatus= ConvertFixStatus(gpsInfo.Status);
					info.VideoCameraFrameId= (long)gpsInfo.SequenceNum;
				}

                // One slot per defined tag, in definition order; slots whose header is missing in
                // this frame stay null.
                info.AdditionalStatusTags = new object[_extraTagNames.Count];
				foreach (var entry in GetFrameHeaderData(frameInfo))
				{
					var tagName = entry.Key;
					if (_extraTagNames.Contains(tagName))
					{
						var index = _extraTagNames.IndexOf(tagName);
						info.AdditionalStatusTags[index] = GetTagValue(entry.Value.Item1);
					}

					// Comment tags are looked up separately, and skipped if no such name was
					// defined on the first frame.
					if (!string.IsNullOrEmpty(entry.Value.Item2))
					{
						tagName += "_comment";
						var index = _extraTagNames.IndexOf(tagName);
						if (index >= 0)
							info.AdditionalStatusTags[index] = entry.Value.Item2;
					}
				}


				// Times only the AddVideoFrame call, not the status gathering above.
				var sw = Stopwatch.StartNew();
				// GPS timestamps are passed when either one exists; the missing one becomes
				// AdvTimeStamp.Missing through ConvertTime.
				if (frameInfo.GPSEndTimeStamp.HasValue ||
				    frameInfo.GPSStartTimeStamp.HasValue)
				{
					if (frame.Info.BitDepth == 8)
					{
						_recorder.AddVideoFrame(frame.ToBytes(), _compress, _compression,
							startTimeStamp: ConvertTime(frameInfo.GPSStartTimeStamp),
							endTimeStamp: ConvertTime(frameInfo.GPSEndTimeStamp), info,
							imageData: AdvImageData.ImageData8Bit);
					}
					else
					{
						_recorder.AddVideoFrame(frame.ToUshorts(), _compress, _compression,
							startTimeStamp: ConvertTime(frameInfo.GPSStartTimeStamp),
							endTimeStamp: ConvertTime(frameInfo.GPSEndTimeStamp), info,
							imageData: AdvImageData.ImageDataNative16Bit);
					}
				}
				else
				{
					if (frame.Info.BitDepth == 8)
					{
						_recorder.AddVideoFrame(frame.ToBytes(), _compress, _compression,
							info,
							imageData: AdvImageData.ImageData8Bit);
					}
					else
					{
						_recorder.AddVideoFrame(frame.ToUshorts(), _compress, _compression,
							info,
							imageData: AdvImageData.ImageDataNative16Bit);
					}
				}

				// A frame counts as too slow when its write took longer than its exposure, e.g. a
				// 10 ms exposure written in 12 ms.
				if (frameInfo.ExposureMs is double d)
				{
					var ms = sw.Elapsed.TotalMilliseconds;
					if (frameInfo.ExposureMs.Value < ms)
					{
						_tooSlow++;
					}
				}

				// The check runs only when the count is exactly 5, so the switch happens at most
				// once. Nothing turns compression back on for this writer.
				if (WrittenFrameCount == 5 && _tooSlow > 2)
				{
					// At end of 5 frames, stop compressing as we are likely recording
					// at a rate near the speed limit.
					_compress = false;
					_compression = null;
				}

            }
        }

		private bool _compress = true;
		private PreferredCompression? _compression = PreferredCompression.PreferSpeedCompression;

		/// <summary>
		/// A null or empty status, or text that does not parse as a GpsReceiverStatus, gives NoFix.
		/// Locked gives GoodFix and PartialData gives UglyFix. A numeric string that parses to an
		/// undefined enum value reaches the default case and throws.
		/// </summary>
		private FixStatus ConvertFixStatus(string gpsInfoStatus)
		{
			if (string.IsNullOrEmpty(gpsInfoStatus))
				return FixStatus.NoFix;

			if (Enum.TryParse<GpsReceiverStatus>(gpsInfoStatus, out var status))
			{
				switch (status)
				{
					case GpsReceiverStatus.NoSignal:
					case GpsReceiverStatus.Initializing:
						return FixStatus.NoFix;
					case GpsReceiverStatus.PartialData:
						return FixStatus.UglyFix;
					case GpsReceiverStatus.Locked:
						return FixStatus.GoodFix;
					case GpsReceiverStatus.BadData:
					case GpsReceiverStatus.BadCalibrationReduceEndPos:
						return FixStatus.NoFix;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return FixStatus.NoFix;
		}

		private AdvTimeStamp ConvertTime(DateTime? dateTime)
		{
			if (dateTime.HasValue)
				return AdvTimeStamp.FromDateTime(dateTime.Value);
			return AdvTimeStamp.Missing;
		}

		/// <summary>
		/// Does nothing when starting the file failed, because the recorder was cleared then.
		/// </summary>
		protected override void FinishImpl()
		{
			_recorder?.FinishRecording();
		}

		protected override BufferFrame LoadFrameImpl(string filePath, int targetColorPlanes, int targetBitDepth)
		{
			throw new NotSupportedException("Reading ADV files is not supported");
		}

		public override int WrittenFrameCount { get; protected set; }

		/// <summary>
		/// The writer produces one file, named with the "adv" extension.
		/// </summary>
		protected override void Initialize()
		{
			FileNameProvider.Initialize(FileNameProviderModes.SingleFile, Extension);

		}

		/// <summary>
		/// Only drops the recorder reference; finishing the recording is left to FinishImpl.
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			_recorder = null;
		}

        public override CaptureFormat CaptureFormat { get; } = CaptureFormat.Adv;
	}
}
