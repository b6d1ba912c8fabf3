/*
 * Handles GigE Vision cameras through the camera's GigE image settings rather than Format7 modes.
 * The size, step and colour-space getters each read GigEImageSettingsInfo from the camera on every
 * call. Setup converts the colour space to a pixel format and passes it with the size to
 * ApplySettings. ApplySettings reads the current image settings, replaces only the fields supplied
 * and writes them back.
 */
using System.Collections.Generic;
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Utilities;
using FlyCapture2Managed;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.PointGrey
{
    internal class GigEModeHelper : CameraModeHelperBase, ICameraModeHelper
    {
        private readonly ManagedGigECamera _camera;

        public GigEModeHelper(ManagedGigECamera camera)
        {
            _camera = camera;
        }

        public void SetXOffset(int value)
        {
        }

        public Size GetOffsetStepSize()
        {
            // Offset granularity; MELREMEXPanFeature and MELREMEXTiltFeature use its Width and
            // Height as their steps.
            GigEImageSettingsInfo info = _camera.GetGigEImageSettingsInfo();
            return new Size((int)info.offsetHStepSize, (int)info.offsetVStepSize);
        }
        
        public void SetYOffset(int value)
        {
        }

        public Size GetSizeStepSize()
        {
            // ROI size granularity, to which MELREMEXResolutionControl rounds requested sizes
            // down.
            GigEImageSettingsInfo info = _camera.GetGigEImageSettingsInfo();
            return new Size((int) info.imageHStepSize, (int) info.imageVStepSize);
        }

        public Size GetMaxSize()
        {
            GigEImageSettingsInfo info = _camera.GetGigEImageSettingsInfo();
            // MELREMEXResolutionControl uses this as the sensor size.
            return new Size((int) info.maxWidth, (int) info.maxHeight);
        }

        public IEnumerable<ColourSpace> GetColourSpaces()
        {
            GigEImageSettingsInfo info = _camera.GetGigEImageSettingsInfo();
            // Lazy, so the camera is only queried once the caller starts enumerating.
            foreach (ColourSpace cs in GetPixelFormats(info.pixelFormatBitField, info.vendorPixelFormatBitField))
            {
                Logger.Info($"Camera supports {cs} via GigE");
                yield return cs;
            }
        }

        public void Setup(Size size, IColourSpace colourSpace)
        {
            ApplySettings(size, GetPixelFormat(colourSpace), null, null);
        }

        private void ApplySettings(Size? size, PixelFormat? pixelFormat, int? offsetX, int? offsetY)
        {
            // The reported area of interest can be set for the GEV cameras.
            ManagedGigECamera gigECamera = _camera;

            try
            {
                // Read before any change is made; an error while reading it is handled by the
                // outer catch.
                GigEImageSettings imgSettings = gigECamera.GetGigEImageSettings();

                try
                {
                    uint currHBin = 0;
                    uint currVBin = 0;
                    gigECamera.GetGigEImageBinningSettings(ref currHBin, ref currVBin);

                    // A second read supplies the copy that is modified and written.
                    GigEImageSettings imageSettings = _camera.GetGigEImageSettings();

                    if (size.HasValue)
                    {
                        imageSettings.width = (uint)size.Value.Width;
                        imageSettings.height = (uint)size.Value.Height;
                    }
                    if (pixelFormat.HasValue)
                        imageSettings.pixelFormat = pixelFormat.Value;
                    // Offsets change only when supplied, and Setup supplies none, so a new size
                    // keeps the camera's current offsets, unlike Format7Helper.
                    if (offsetX.HasValue)
                        imageSettings.offsetX = (uint)offsetX;
                    if (offsetY.HasValue)
                        imageSettings.offsetY = (uint)offsetY;

                    gigECamera.SetGigEImageSettings(imageSettings);
                }
                catch (FC2Exception fc2Exception3)
                {
                    ReportError(
                        "Error applying image settings - attempting to revert to previous mode",
                        fc2Exception3);

                    // Revert settings if an error occured back to original
                    gigECamera.SetGigEImageSettings(imgSettings);
                    fc2Exception3.Dispose();
                }
            }
            catch (FC2Exception fc2Exception)
            {
                // Catches a failure of the first read; errors from the inner block come out of
                // ReportError as InvalidOperationException and are not caught here.
                ReportError("Error getting current image settings", fc2Exception);
                fc2Exception.Dispose();
            }
        }
    }
}
