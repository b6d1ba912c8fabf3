/*
 * Drives a FlyCapture2 camera through Format7 custom-image modes. The constructor scans the mode
 * values from 0 up to Mode31 and fixes on the supported one with the largest maximum area, and
 * every later query and write uses that mode. Setup, SetXOffset and SetYOffset each lead into
 * ApplyF7Settings. That method reads the camera's current Format7 configuration, overlays only the
 * values passed, and skips the camera entirely if nothing changed. Otherwise it validates the
 * result, stops capture, writes it with the recommended packet size and restarts capture if it had
 * been running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RenreVia.Base;
using FlyCapture2Managed;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.PointGrey
{
    internal class Format7Helper : CameraModeHelperBase, ICameraModeHelper
    {
        private readonly ManagedCamera _camera;
        /// <summary>
        /// Chosen once in the constructor; CreateF7Info forces it into every configuration that is
        /// written.
        /// </summary>
        private  Mode _mode;

        public Format7Helper(ManagedCamera camera)
        {
            _camera = camera;
            _mode = FindBestMode();
        }

        private Mode FindBestMode()
        {
            // Unsupported modes come back null and are dropped, and the rest are ranked by
            // maxWidth times maxHeight. For example, 2048x1536 in one mode beats 1024x768 in
            // another. If no mode is supported, First throws InvalidOperationException and the
            // helper cannot be built.
            return GetModes().Select(GetFormat7Info).Where(x => x != null).OrderByDescending(x => x.maxHeight * x.maxWidth).First().mode;
        }

        IEnumerable<Mode> GetModes()
        {
            for (Mode mode = 0; mode <= Mode.Mode31; mode++)
                yield return mode;
        }

        public Size GetMaxSize()
        {
            // Each getter queries the camera afresh for the chosen mode instead of caching the
            // info.
            Format7Info info = GetFormat7Info(_mode);
            return new Size((int) info.maxWidth, (int) info.maxHeight);
        }

        public Size GetOffsetStepSize()
        {
            Format7Info info = GetFormat7Info(_mode);
            return new Size((int) info.offsetHStepSize, (int) info.offsetVStepSize);
        }

        public Size GetSizeStepSize()
        {
            Format7Info info = GetFormat7Info(_mode);
            return new Size((int) info.imageHStepSize, (int) info.imageVStepSize);
        }

        /// <summary>
        /// Returns null when the camera reports the mode unsupported; a library error is logged and
        /// raised as InvalidOperationException through ReportError.
        /// </summary>
        private Format7Info GetFormat7Info(Mode mode)
        {
            bool supported = false;
            try
            {
                Format7Info info = _camera.GetFormat7Info(mode, ref supported);
                if (!supported)
                {
                    Logger.Info($"Format7 not supported in mode {mode}");
                    return null;
                }
                return info;
            }
            catch (FC2Exception ex)
            {
                ReportError("Getting Format7 Info", ex);
                ex.Dispose();
            }
            return null;
        }

        public IEnumerable<ColourSpace> GetColourSpaces() 
        {
            Format7Info f7Info = GetFormat7Info(_mode);
            foreach (ColourSpace cs in GetPixelFormats(f7Info.pixelFormatBitField, f7Info.vendorPixelFormatBitField))
            {
                Logger.Info($"Camera supports {cs} via Fmt7");
                yield return cs;
            }
        }

        public void Setup(Size size, IColourSpace colourSpace)
        {
            // Passing a size with no offsets makes CreateF7Info reset both offsets to zero.
            ApplyF7Settings(size, GetPixelFormat(colourSpace), null, null);
        }

        public void SetXOffset(int offset)
        {
            // Only the horizontal offset changes; width, height, vertical offset and pixel format
            // are kept from the current Format7 configuration.
            ApplyF7Settings(null, null, offset, null);
        }

        public void SetYOffset(int offset)
        {
            ApplyF7Settings(null, null, null, offset);
        }

        private void ApplyF7Settings(Size? size, PixelFormat? pixelFormat, int? offsetX, int? offsetY)
        {
            // Both start at the enum's count members as sentinels, so the check below can detect a
            // read that left them unchanged.
            VideoMode currVideoMode = VideoMode.NumberOfVideoModes;
            FrameRate currFrameRate = FrameRate.NumberOfFrameRates;

            // Stays default-constructed unless the camera is already in Format7, in which case it
            // is filled with the live configuration. It is the baseline for both the overlay and
            // the no-change check.
            Format7ImageSettings srcImageSettings = new Format7ImageSettings();
            uint pPacketSize = 0;

            ManagedCamera camera = _camera;

            try
            {
                camera.GetVideoModeAndFrameRate(ref currVideoMode, ref currFrameRate);
            }
            catch (FC2Exception fc2Exception)
            {
                ReportError("Error getting current video mode and frame rate", fc2Exception);
            }

            if (currVideoMode == VideoMode.NumberOfVideoModes || currFrameRate == FrameRate.NumberOfFrameRates)
            {
                throw new InvalidOperationException("Bug: video mode or frame rate is invalid, this should not happen.");
            }

            if (currVideoMode == VideoMode.VideoModeFormat7)
            {
                float pPercentage = 0.0f;

                try
                {
                    camera.GetFormat7Configuration(srcImageSettings, ref pPacketSize, ref pPercentage);
                }
                catch (FC2Exception fc2Exception3)
                {
                    ReportError(
                        "Error getting current Format7 configuration",
                        fc2Exception3);
                }
            }

            // Overlays only the values passed on top of the baseline, with the mode forced to
            // _mode.
            Format7ImageSettings dstImageSettings = CreateF7Info(srcImageSettings, size, pixelFormat, offsetX,
                offsetY);

            // Compares every field CreateF7Info can change, so an unchanged result avoids stopping
            // capture for nothing, e.g. when the same offset is set twice.
            if (dstImageSettings.pixelFormat == srcImageSettings.pixelFormat
                && dstImageSettings.height == srcImageSettings.height
                && dstImageSettings.width == srcImageSettings.width
                && dstImageSettings.mode == srcImageSettings.mode
                && dstImageSettings.offsetX == srcImageSettings.offsetX
                && dstImageSettings.offsetY == srcImageSettings.offsetY)
            {
                // No changes to ROI. Don't send anything to the camera
                return;
            }

            // Validation runs before capture is stopped, so rejected settings leave capture
            // running.
            Format7PacketInfo packetInfo = GetPacketInfoForSettings(camera, dstImageSettings);

            try
            {
                // Remembers whether capture was stopped, so capture is restarted only in that
                // case.
                bool restartCapture = StopCaptureIfRunning(camera);

                // Send settings to the ROI to the camera. Probably won't be accepted while capture is running
                camera.SetFormat7Configuration(dstImageSettings, packetInfo.recommendedBytesPerPacket);
                if (restartCapture)
                    camera.StartCapture();
            }
            catch (FC2Exception fc2Exception33)
            {
                TraceFormat7Settings(dstImageSettings);
                ReportError("Failed to adjust the Format7 settings, even after stopping the camera", fc2Exception33);
            }
        }

        /// <summary>
        /// Treats an FC2Exception from StopCapture as meaning capture was not running; true means
        /// capture was stopped and must be restarted.
        /// </summary>
        private bool StopCaptureIfRunning(ManagedCamera camera)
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
        /// The camera checks the settings and returns packet info, whose recommendedBytesPerPacket
        /// is used for the write. Invalid settings are logged and raise InvalidOperationException;
        /// a library error is logged and raised through ReportError.
        /// </summary>
        private Format7PacketInfo GetPacketInfoForSettings(ManagedCamera camera, Format7ImageSettings settings)
        {
            bool valid = false;
            try
            {
                // Check the settings
                Format7PacketInfo packetInfo = camera.ValidateFormat7Settings(settings, ref valid);
                if (!valid)
                {
                    TraceFormat7Settings(settings);
                    throw new InvalidOperationException("The Format7 parameters that were generated were invalid");
                }
                return packetInfo;
            }
            catch (FC2Exception fc2Exception3)
            {
                TraceFormat7Settings(settings);
                ReportError("The Format7 parameters that were generated were invalid : " + fc2Exception3.Message, fc2Exception3);
                throw new Exception();
            }
        }

        /// <summary>
        /// Logs each field of a configuration on its own line when the camera refuses it.
        /// </summary>
        private static void TraceFormat7Settings(Format7ImageSettings settings)
        {
            Logger.Info($"pixelFormat : {settings.pixelFormat}");
            Logger.Info($"mode : {settings.mode}");
            Logger.Info($"width : {settings.width}");
            Logger.Info($"height : {settings.height}");
            Logger.Info($"offsetX : {settings.offsetX}");
            Logger.Info($"offsetY : {settings.offsetY}");
        }

        /// <summary>
        /// Builds a new object from the baseline so the source stays unchanged for the no-change
        /// comparison in ApplyF7Settings.
        /// </summary>
        private Format7ImageSettings CreateF7Info(Format7ImageSettings srcsettings, Size? size, PixelFormat? pixelFormat, int? offsetX, int? offsetY)
        {
            Format7ImageSettings dstsettings = new Format7ImageSettings
                {mode = srcsettings.mode, width = srcsettings.width, height = srcsettings.height, offsetX = srcsettings.offsetX, offsetY = srcsettings.offsetY, pixelFormat = srcsettings.pixelFormat};

            dstsettings.mode = _mode;
            if (size.HasValue)
            {
                dstsettings.width = (uint) size.Value.Width;
                dstsettings.height = (uint) size.Value.Height;
            }

            // An explicit offset wins; with none, a new size resets the offset to 0, and with
            // neither the baseline offset stays. E.g. Setup(640x480) gives offsets 0,0, and a
            // later SetXOffset(32) gives 640x480 at x 32 with offsetY still 0.
            if (offsetX.HasValue)
            {
                dstsettings.offsetX = (uint)offsetX.Value;
            }
            else
            {
                if (size.HasValue)
                    dstsettings.offsetX = 0;
            }

            if (offsetY.HasValue)
            {
                dstsettings.offsetY = (uint)offsetY.Value;
            }
            else
            {
                if (size.HasValue)
                    dstsettings.offsetY = 0;
            }

            if (pixelFormat.HasValue)
                dstsettings.pixelFormat = pixelFormat.Value;

            return dstsettings;
        }

        /// <summary>
        /// Exact runtime-type comparison, so a subclass of ManagedCamera does not count.
        /// </summary>
        protected bool IsIIDC()
        {
            if (_camera == null)
                return false;

            return _camera.GetType() == typeof(ManagedCamera);
        }
        
        protected bool IsGEV()
        {
            if (_camera == null)
                return false;

            return _camera.GetType() == typeof(ManagedGigECamera);
        }
    }
}
