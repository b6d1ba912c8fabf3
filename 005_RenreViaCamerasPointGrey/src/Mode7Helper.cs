namespace RenreVia.Cameras.PointGrey
{
	using FlyCapture2Managed;
	using RenreVia.Base;
	using RenreVia.Base.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	internal class Mode7Helper : CameraModeHelperBase, ICameraModeHelper
	{
		readonly ManagedCamera _camera;

		public Mode7Helper(FlyCapture2Managed.ManagedCamera camera)
		{
			_camera = camera;
		}

		public Size GetMaxSize()
		{
			var fmt7 = GetFormat7Info();
			return new System.Drawing.Size((int)fmt7.maxWidth, (int)fmt7.maxHeight);
		}

		public Size GetOffsetStepSize()
		{
			var fmt7 = GetFormat7Info();
			return new Size((int)fmt7.offsetHStepSize, (int)fmt7.offsetVStepSize);
		}

		public Size GetSizeStepSize()
		{
			var fmt7 = GetFormat7Info();
			return new Size((int)fmt7.imageHStepSize, (int)fmt7.imageVStepSize);
		}

		/// <summary>
		/// Returns default(Format7Info) after reporting an error, so callers then see zero sizes
		/// and steps and no pixel formats.
		/// </summary>
		private Format7Info GetFormat7Info()
		{
			bool supported = false;
			try
			{
				return _camera.GetFormat7Info(Mode.Mode7, ref supported);
			}
			catch (FC2Exception ex)
			{
				ReportError("Getting Mode7 Info", ex);
				ex.Dispose();
			}
			return default(Format7Info);
		}

		public IEnumerable<ColourSpace> GetColourSpaces()
		{
			var fmt7 = GetFormat7Info();
			foreach (var cs in GetPixelFormats(fmt7.pixelFormatBitField, fmt7.vendorPixelFormatBitField))
				yield return cs;
		}

		public void Setup(Size size, IColourSpace colourSpace)
		{
			ApplyF7Settings(size: size, pixelFormat: GetPixelFormat(colourSpace));
		}

		public void SetXOffset(int offset)
		{
			ApplyF7Settings(offsetX: offset);
		}

		public void SetYOffset(int offset)
		{
			ApplyF7Settings(offsetY: offset);
		}

		/// <summary>
		/// Get current video mode and frame rate applied to the camera, and then
		/// set Format7 adjustments using the passed values
		/// </summary>
		/// <param name="size">Size (if any) to apply</param>
		/// <param name="pixelFormat">Pixel format (if any) to apply</param>
		/// <param name="offsetX">X offset (if any) to apply</param>
		/// <param name="offsetY">Y offset (if any) to apply</param>
		private void ApplyF7Settings(Size? size = null, PixelFormat? pixelFormat = null, int? offsetX = null, int? offsetY = null)
		{
			// NumberOfVideoModes and NumberOfFrameRates act as "not read" markers; if the query
			// below fails they stay unchanged and the check after it throws.
			VideoMode curVideoMode = VideoMode.NumberOfVideoModes;
			FrameRate curFramerate = FrameRate.NumberOfFrameRates;
			Format7ImageSettings curF7Info = new Format7ImageSettings();
			uint f7PacketSize = 0;

			try
			{
				_camera.GetVideoModeAndFrameRate(ref curVideoMode, ref curFramerate);
			}
			catch (FC2Exception ex)
			{
				ReportError("Error getting current video mode and frame rate", ex);
			}

			// A failed query is reported first and then still ends here in an exception, so no
			// settings are applied.
			if (curVideoMode == VideoMode.NumberOfVideoModes || curFramerate == FrameRate.NumberOfFrameRates)
			{
				throw new InvalidOperationException("Bug: video mode or frame rate is invalid, this should not happen.");
			}

			// Get the current settings
			if (curVideoMode == VideoMode.VideoModeFormat7)
			{
				float dummyPercent = 0;
				try
				{
					_camera.GetFormat7Configuration(curF7Info, ref f7PacketSize, ref dummyPercent);
				}
				catch (FC2Exception ex)
				{
					ReportError("Error getting current Format7 configuration", ex);
				}
			}



			Format7ImageSettings f7Info = CreateF7Info(curF7Info, size, pixelFormat, offsetX, offsetY);

			// The comparison includes mode, so leaving another Format7 mode for Mode7 counts as a
			// change even when size, format and offsets match.
			bool settingsDiffer = (f7Info.pixelFormat != curF7Info.pixelFormat) ||
				(f7Info.height != curF7Info.height) ||
				(f7Info.width != curF7Info.width) ||
				(f7Info.mode != curF7Info.mode) ||
				(f7Info.offsetX != curF7Info.offsetX) ||
				(f7Info.offsetY != curF7Info.offsetY);

			if (!settingsDiffer)
				return; // Already set

			// Validation runs before capture is stopped, so settings that fail validation throw
			// here and capture is left running.
			var fmt7PacketInfo = GetPacketInfoForSettings(_camera, f7Info);
			try
			{
				// StopCapture throwing is read as "was not running", so capture is restarted only
				// when the stop succeeded.
				var wasRunning = StopCaptureIfRunning(_camera);
				_camera.SetFormat7Configuration(f7Info, fmt7PacketInfo.recommendedBytesPerPacket);
				if (wasRunning)
				{
					_camera.StartCapture();
				}
			}
			catch (FC2Exception ex)
			{
				// Failed, trace the settings we were trying
				TraceFormat7Settings(f7Info);

				// Un-resolvable error
				ReportError("Failed to adjust the mode7 settings, even after stopping the camera", ex);
			}
		}

		/// <summary>
		/// Returns true only when StopCapture completes without an FC2Exception.
		/// </summary>
		private bool StopCaptureIfRunning(FlyCapture2Managed.ManagedCamera camera)
		{
			try
			{
				camera.StopCapture();
				return true;
			}
			catch (FC2Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Settings the camera reports as not valid are refused; an FC2Exception is logged,
		/// reported and rethrown as a plain Exception.
		/// </summary>
		private Format7PacketInfo GetPacketInfoForSettings(ManagedCamera camera, Format7ImageSettings settings)
		{
			bool valid = false;
			try
			{
				var packetInfo = camera.ValidateFormat7Settings(settings, ref valid);
				if (!valid)
				{
					TraceFormat7Settings(settings);
					throw new InvalidOperationException("The Mode7 parameters that were generated were invalid");
				}
				return packetInfo;
			}
			catch (FC2Exception ex)
			{
				TraceFormat7Settings(settings);

				ReportError("The Mode7 parameters that were generated were invalid : " + ex.Message, ex);
				throw new Exception();
			}
		}

		private static void TraceFormat7Settings(Format7ImageSettings settings)
		{
			Logger.Info(string.Format("pixelFormat : {0}", settings.pixelFormat));
			Logger.Info(string.Format("mode : {0}", settings.mode));
			Logger.Info(string.Format("width : {0}", settings.width));
			Logger.Info(string.Format("height : {0}", settings.height));
			Logger.Info(string.Format("offsetX : {0}", settings.offsetX));
			Logger.Info(string.Format("offsetY : {0}", settings.offsetY));
		}

		/// <summary>
		/// Create a Format7 settings definition for use in mode 7 operations. If a setting is not passed,
		/// then the ones present in srcsettings will be used. Use this function to change only the settings
		/// you need for an operation. Call ValidateFormat7Settings with the returned Format7Settings
		/// to check if they are working for the camera, and then SetFormat7Configuration to update.
		/// </summary>
		/// <param name="srcsettings">A Format7Image settings to use for settings that were not specified</param>
		/// <param name="size">Optional size to change to</param>
		/// <param name="pixelFormat">Optional pixel format to change to</param>
		/// <param name="offsetX">Optional horizontal offset to change to</param>
		/// <param name="offsetY">Optional vertical offset to change to</param>
		/// <returns></returns>
		private Format7ImageSettings CreateF7Info(Format7ImageSettings srcsettings, Size? size, PixelFormat? pixelFormat, int? offsetX, int? offsetY)
		{
			// Starting from a copy means any setting not passed keeps its current value.
			Format7ImageSettings dest = new Format7ImageSettings()
			{
				// Copy the source FORMAT7 Settings
				mode = srcsettings.mode,
				width = srcsettings.width,
				height = srcsettings.height,
				offsetX = srcsettings.offsetX,
				offsetY = srcsettings.offsetY,
				pixelFormat = srcsettings.pixelFormat
			};

			dest.mode = Mode.Mode7;

			// Width and height are cast to uint unchecked, so a negative value wraps to a large
			// number and will then fail validation.
			if (size != null)
			{
				dest.width = (uint)size.Value.Width;
				dest.height = (uint)size.Value.Height;
			}

			// Adjust offsets. When only the size changes, the offsets are zeroed.
			if (offsetX.HasValue)
				dest.offsetX = (uint)offsetX.Value;
			else if (size != null)
				dest.offsetX = 0;

			if (offsetY.HasValue)
				dest.offsetY = (uint)offsetY.Value;
			else if (size != null)
				dest.offsetY = 0;

			if (pixelFormat.HasValue)
			{
				dest.pixelFormat = (PixelFormat)pixelFormat;
			}
			return dest;
		}

		/// <summary>
		/// Exact type match, so a subclass of ManagedCamera gives false.
		/// </summary>
		protected bool IsIIDC()
		{
			if (_camera == null) return false;
			return _camera.GetType() == typeof(ManagedCamera);
		}

		protected bool IsGEV()
		{
			if (_camera == null) return false;
			return _camera.GetType() == typeof(ManagedGigECamera);
		}
	}
}
