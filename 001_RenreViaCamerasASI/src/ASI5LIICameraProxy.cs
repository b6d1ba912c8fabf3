/*
 * Drives an ASI camera through the static ASICameraDll SDK: the constructor opens the device and
 * Dispose closes it. GetControls builds the bin, resolution and colour-space controls and keeps
 * them in fields, so it must run before SetupGrabThread or GrabFrame, which both read those
 * fields. SetupGrabThread sends the chosen size, bin and image type to the SDK and starts capture.
 * Each GrabFrame call fills a new bitmap with one frame, and TearDownGrabThrad stops capture. The
 * selected colour-space name picks both the SDK image type and the bitmap pixel format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using RenreVia.Base.FileWriters;
using RenreVia.Base.PropertyControls;
using RenreVia.Interfaces;
using RenreVia.Base;
using AlvaRa.ASISDK;

namespace RenreVia.Cameras.ASI
{
    public class ASI5LIICameraProxy : CameraProxyBase
    {
        /// <summary>
        /// Null until GetVideoControls runs; SetupGrabThread and GrabFrame dereference these fields
        /// without checks.
        /// </summary>
        private ResolutionPropertyControl _res;
        private ColourSpacePropertyControl _colourControl;
        private BinPropertyControl _bin;

        public ASI5LIICameraProxy(DeviceTagData dtd)
        {
            // open the camera
            var isOpen = ASICameraDll.openCamera((int) dtd.DeviceTag);
            // A failed open throws, so no proxy exists for a device that could not be opened.
            if (!isOpen)
            {
                throw new InvalidOperationException("Could not open ASI device");
            }
            ASICameraDll.isColorCam();
            ASICameraDll.isImgTypeSupported(ASICameraDll.IMG_TYPE.IMG_RGB24);
            this.Name = dtd.DeviceName;
        }

        public override void Dispose()
        {
            ASICameraDll.closeCamera();
        }

        public override Dictionary<string, List<IBasePropertyControl>> GetControls(IPreviewControl previewControl)
        {
            Tracer.TraceStart();
            // The initializer runs its entries in order, so GetVideoControls creates _bin before
            // GetCameraControls passes it to the pan and tilt features.
            var result = new Dictionary<string, List<IBasePropertyControl>>
            {
                {"Video Format", GetVideoControls(previewControl)},
                {"Camera Controls", GetCameraControls(previewControl)}
            };
            Tracer.TraceEnd();
            return result;
        }

        private List<IBasePropertyControl> GetVideoControls(IPreviewControl previewControl)
        {
            var result = new List<IBasePropertyControl>();
            var fileFormatChooser = new OutputFormatChooser("avi");
            result.Add(fileFormatChooser);

            // The bin control is created first because the resolution control below takes it as a
            // dependency.
            _bin = new BinPropertyControl(new BinFeature(), previewControl);
            result.Add(_bin);
            _res = new ResolutionPropertyControl(previewControl, _bin);
            result.Add(_res);

            var colourSpaces = GetColorSpaces();
            // The first listed colour space becomes the default, because EnumFeature starts on the
            // first value.
            _colourControl = new ColourSpacePropertyControl(new EnumFeature(
                "ColourSpace", colourSpaces.Select(x => x.Name).ToList()), colourSpaces, previewControl)
            {
                Id = CommonPropertyIDs.ColourSpaceId
            };
            result.Add(_colourControl);
            return result;
        }

        private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
        {
            var result = new List<IBasePropertyControl>();

            result.Add(new IntPropertyControl(
                    new IntFeature("Turbo USB", ASICameraDll.ControlId.CONTROL_BANDWIDTHOVERLOAD),
                    previewControl));
            // White balance controls are offered only on colour cameras.
            if (ASICameraDll.isColorCam())
            {
                result.Add(new IntPropertyControl(
                        new IntFeature("White Bal (B)", ASICameraDll.ControlId.CONTROL_WB_B),
                        previewControl));
                result.Add(new IntPropertyControl(
                        new IntFeature("White Bal (R)", ASICameraDll.ControlId.CONTROL_WB_R),
                        previewControl));
            }

            result.Add(new IntPropertyControl(
                   new IntFeature("Brightness", ASICameraDll.ControlId.CONTROL_BRIGHTNESS),
                   previewControl));
            result.Add(new IntPropertyControl(
                    new IntFeature("Gain", ASICameraDll.ControlId.CONTROL_GAIN),
                    previewControl));
            result.Add(new IntPropertyControl(
                    new IntFeature("Gamma", ASICameraDll.ControlId.CONTROL_GAMMA),
                    previewControl));
            // Pan and tilt read the bin control, which GetVideoControls must already have set.
            result.Add(new IntPropertyControl(new PanFeature(_bin), null, previewControl)
            {
                Id = CommonPropertyIDs.OriginX
            }
            );
            result.Add(new IntPropertyControl(new TiltFeature(_bin), null, previewControl)
            {
                Id = CommonPropertyIDs.OriginY
            }
            );
            result.Add(new DiscreteValuePropertyControl(new FlipFeature(), previewControl, false));
            var exposureControl = new IntAsDoublePropertyControl(new IntFeature("Exposure (ms)", ASICameraDll.ControlId.CONTROL_EXPOSURE), previewControl);
            exposureControl.Logarithmic = true;
            exposureControl.Id = CommonPropertyIDs.ExposureId;
            // Logarithmic scaling and a display factor of 1000 are applied on top of the integer
            // SDK exposure value.
            exposureControl.DisplayScaling = 1000;
            result.Add(exposureControl);
            return result;
        }

        private List<ColourSpace> GetColorSpaces()
        {
            List<ColourSpace> colorSpaces = new List<ColourSpace>();
            // RGB24 needs both SDK support and a colour sensor; the order here is RGB24, MONO8,
            // RAW8.
            if (ASICameraDll.isImgTypeSupported(ASICameraDll.IMG_TYPE.IMG_RGB24)
                && ASICameraDll.isColorCam())
            {
                colorSpaces.Add(new ColourSpace(ColourSpaceId.RGB24, "RGB24", 1, 3, false, 8));
            }

            if (ASICameraDll.isImgTypeSupported(ASICameraDll.IMG_TYPE.IMG_Y8))
            {
                colorSpaces.Add(new ColourSpace(ColourSpaceId.Mono8, "MONO8", 1, 1, false, 8));
            }

            if (ASICameraDll.isImgTypeSupported(ASICameraDll.IMG_TYPE.IMG_RAW8))
            {
                // RAW8 reports the sensor's Bayer layout, or Mono8 on a mono camera, as its colour
                // space id.
                colorSpaces.Add(new ColourSpace(GetRawColorSpace(), "RAW8", 1, 1, false, 8));
            }
            return colorSpaces;
        }

        private ColourSpaceId GetRawColorSpace()
        {
            // Mono sensors have no Bayer layout, so raw data is treated as plain 8-bit grey.
            if (!ASICameraDll.isColorCam())
            {
                return ColourSpaceId.Mono8;
            }
            switch (ASICameraDll.getColorBayer())
            {
                case ASICameraDll.BayerPattern.BayerRG:
                    return ColourSpaceId.BayerRG8;
                case ASICameraDll.BayerPattern.BayerBG:
                    return ColourSpaceId.BayerBG8;
                case ASICameraDll.BayerPattern.BayerGR:
                    return ColourSpaceId.BayerGR8;
                case ASICameraDll.BayerPattern.BayerGB:
                    return ColourSpaceId.BayerGB8;
            }
            // Reached only if the SDK reports a Bayer pattern not handled above.
            throw new ArgumentOutOfRangeException();
        }
        protected override void TearDownGrabThrad()
        {
            ASICameraDll.stopCapture();
        }

        protected override ICapturedFrame GrabFrame()
        {
            var resolution = _res.GetSize();
            var bitmapFormat = GetBitmapFormat();

            // Create the destination bitmap
            Bitmap bmp = CreateBitmap(resolution, bitmapFormat);
            BitmapData destData = bmp.LockBits(new Rectangle(0, 0, resolution.Width, resolution.Height),
                ImageLockMode.ReadWrite,
                bmp.PixelFormat);
            // Stride already includes GDI+ row padding to four bytes; for example 640x480 at 8bpp
            // gives stride 640 and a 307200-byte buffer, and at 24bpp stride 1920 and 921600
            // bytes.
            var bufsize = destData.Stride * bmp.Height;
            var result = ASICameraDll.getImageData(destData.Scan0, bufsize, 100000);
            // On a failed read the bitmap is unlocked and disposed here, and null is returned, so
            // callers must handle a missing frame.
            if (!result)
            {
                bmp.UnlockBits(destData);
                bmp.Dispose();
                return null;
            }
            bmp.UnlockBits(destData);
            return new BitmapFrame(bmp, _colourControl.GetColorSpaceId());
        }

        private static Bitmap CreateBitmap(Size size, PixelFormat bitmapFormat)
        {
            var bmp = new Bitmap(size.Width, size.Height, bitmapFormat);
            // 8bpp indexed bitmaps need a palette; entry i becomes grey (i,i,i) so raw byte values
            // show as intensities.
            if (bitmapFormat == PixelFormat.Format8bppIndexed)
            {
                var cp = bmp.Palette;
                for (int i = 0; i < 256; i++)
                {
                    cp.Entries[i] = Color.FromArgb(i, i, i);
                }
                // Bitmap.Palette hands out a copy, so the edited palette must be assigned back to
                // take effect.
                bmp.Palette = cp;
            }
            return bmp;
        }

        /// <summary>
        /// Names not listed here throw NotImplementedException.
        /// </summary>
        private PixelFormat GetBitmapFormat()
        {
            switch (_colourControl.Value)
            {
                case "MONO8":
                case "RAW8":
                    return PixelFormat.Format8bppIndexed;
                case "RGB24":
                    return PixelFormat.Format24bppRgb;
                case "RAW16":
                case "MONO16":
                    return PixelFormat.Format16bppGrayScale;
            }
            throw new NotImplementedException("Unsupported colour space");
        }

        protected override void SetupGrabThread()
        {
            // Binning is passed separately below, alongside the size read from the resolution
            // control.
            Size resolution = _res.GetSize();

            // set the ROI area
            ASICameraDll.setStartPos(0, 0);

            // get current image info
            int bin = _bin.Bin;
            // The size, bin and image type must be set before startCapture, which begins the
            // stream GrabFrame reads from.
            ASICameraDll.setImageFormat(resolution.Width, resolution.Height, bin, GetImageType());
            ASICameraDll.startCapture();
        }

        /// <summary>
        /// Maps the selected colour-space name to the SDK image type; names without a case throw.
        /// </summary>
        private ASICameraDll.IMG_TYPE GetImageType()
        {
            switch (_colourControl.Value)
            {
                case "MONO8":
                    return ASICameraDll.IMG_TYPE.IMG_Y8;
                case "RAW8":
                    return ASICameraDll.IMG_TYPE.IMG_RAW8;
                case "RAW16":
                    return ASICameraDll.IMG_TYPE.IMG_RAW16;
                case "RGB24":
                    return ASICameraDll.IMG_TYPE.IMG_RGB24;
            }
            throw new NotImplementedException("Unsupported colour space");
        }

        public override int BadFrameCount
        {
            get
            {
                // The SDK dropped-frame counter is cast to int.
                return (int) ASICameraDll.getDroppedFrames();
            }
        }
    }
}
