/*
 * Wraps a QHY camera behind the application's camera base class: the constructor opens the device
 * through the native wrapper, GetControlsImpl builds the grouped property controls, and the
 * grab-thread hooks configure the sensor and read frames. The resolution, colour-space, pan, tilt
 * and temperature controls are created while building controls and kept in fields, and
 * SetupGrabThread and GrabFrame read them, so controls must be built before grabbing starts.
 * SetupGrabThread sets maximum resolution, bit depth and 1x1 binning, starts live mode, and
 * records the maximum frame length that sizes every frame buffer. Each GrabFrame then reads a
 * region into a new buffer and stamps its metadata.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.QHY
{
    public class QHY5LIICameraProxy : CameraProxyBase
    {
        /// <summary>
        /// Created in GetVideoControls; the grab methods read its current and maximum size, and the
        /// pan and tilt features are built from it.
        /// </summary>
        private ResolutionPropertyControl _res;
        /// <summary>
        /// Supplies bit depth and colour planes for native reads and frame buffers; in raw mode
        /// SetupGrabThread overwrites the current space's Id with the sensor's Bayer pattern.
        /// </summary>
        ColourSpacePropertyControl _colourPropertyControl;

        /// <summary>
        /// Pan and tilt values are passed to the native read as the x and y origin of the region
        /// copied in GrabFrame.
        /// </summary>
        private IntPropertyControl _pan;
        private IntPropertyControl _tilt;

        /// <summary>
        /// Byte count from GetMaxFrameLength, set in SetupGrabThread; it stays zero until then and
        /// is passed to every BufferFrame.
        /// </summary>
        private uint _frameSize;

        public QHY5LIICameraProxy(DeviceTagData dtd)
            : base(dtd)
        {
            // DeviceTag carries the camera index, cast to int for the native open call.
            var camId = (int)dtd.DeviceTag;
            var result = QHYFireCamDLL.OpeniCamera(camId);
            Tracer.Trace(LogLevel.Info, "Opening QHY Camera {0}, result was {1}", camId, result);
            // A result of -1 aborts construction, so no proxy exists for a camera that failed to
            // open.
            if (result == -1)
            {
                throw new InvalidOperationException("Could not open QHY device - OpenCamera returned DEVICETYPE_UNKNOWN");
            }

            _name = dtd.DeviceName;

        }

        /// <summary>
        /// No device call is made here; live mode is only stopped in TearDownGrabThrad.
        /// </summary>
        protected override void BeginStopPreview()
        {
        }

        /// <summary>
        /// Besides building the groups, GetVideoControls fills _res, _colourPropertyControl, _pan
        /// and _tilt, and GetCoolerControls fills _temperatureControl; the grab methods dereference
        /// these fields, so this must run before SetupGrabThread.
        /// </summary>
        protected override Dictionary<string, List<IBasePropertyControl>> GetControlsImpl(IPreviewControl previewControl)
        {
            
            Tracer.TraceStart(LogLevel.Verbose);
            var ret = new Dictionary<string, List<IBasePropertyControl>>
                          {
                              { "Capture Format and Area", GetVideoControls(previewControl) },
                              { "Camera Controls", GetCameraControls(previewControl) },
                              { "Image Controls", GetImageControls(previewControl) },
                              { "Thermal Controls", GetCoolerControls(previewControl) }
                          };
            Tracer.TraceEnd(LogLevel.Verbose);
            return ret;
        }

        /// <summary>
        /// Each image control is bound to a native control id; only the timestamp toggle also
        /// carries a common property Id.
        /// </summary>
        private List<IBasePropertyControl> GetImageControls(IPreviewControl previewControl)
        {
            var controlList = new List<IBasePropertyControl>
                                  {
                                      new DiscreteValuePropertyControl(new SimpleOnOffFeature("Timestamp Frames"), previewControl, false) { Id = CommonPropertyIDs.AddTimestampFrames, ToolTip="Add a timestamp to each frame that will be saved to any capture file." },
                                      new IntPropertyControl(new ColorBalanceIntFeature("WB Blue", QHYFireCamDLL.CONTROL_ID.CONTROL_WBB, false) ,null, previewControl),
                                      new IntPropertyControl(new ColorBalanceIntFeature("WB Green", QHYFireCamDLL.CONTROL_ID.CONTROL_WBG, false), null, previewControl),
                                      new IntPropertyControl(new ColorBalanceIntFeature("WB Red", QHYFireCamDLL.CONTROL_ID.CONTROL_WBR, false), null, previewControl),
                                      new IntPropertyControl(new IntFeature("HDR Mode", QHYFireCamDLL.CONTROL_ID.CONTROL_HDRMODE, false) ,null, previewControl),
                                      new DoublePropertyControl(new DoubleFeature("Contrast", QHYFireCamDLL.CONTROL_ID.CONTROL_CONTRAST, false), null, previewControl),
                                      new IntPropertyControl(new IntFeature("Brightness", QHYFireCamDLL.CONTROL_ID.CONTROL_BRIGHTNESS, false), null, previewControl),
                                      new DoublePropertyControl(new DoubleFeature("Gamma", QHYFireCamDLL.CONTROL_ID.CONTROL_GAMMA, false), null, previewControl)
                                  };
            return controlList;
        }

        private List<IBasePropertyControl> GetCoolerControls(IPreviewControl previewControl)
        {
            var controlList = new List<IBasePropertyControl>();

            // Kept in a field so GrabFrame can copy the current temperature into each frame's
            // info.
            _temperatureControl = new DoubleReadOnlyPropertyControl(new DoubleFeature("Temperature", QHYFireCamDLL.CONTROL_ID.CONTROL_TEMP, true), previewControl);

            controlList.Add(_temperatureControl);
            controlList.Add(new IntPropertyControl(new IntFeature("Cooler", QHYFireCamDLL.CONTROL_ID.CONTROL_COOLER, false), null, previewControl));
            return controlList;
        }

        private List<IBasePropertyControl> GetVideoControls(IPreviewControl previewControl)
        {
            var controlList = new List<IBasePropertyControl>();

            _res = new ResolutionPropertyControl(previewControl);
            var colourSpaces = GetColorSpaces();
            // The enum options are the names of the reported colour spaces, in list order;
            // EnumFeature makes the first one the initial value.
            _colourPropertyControl = new ColourSpacePropertyControl(new EnumFeature("ColourSpace", colourSpaces.Select(x => x.Name).ToList()), colourSpaces, previewControl)
            {
                Id = CommonPropertyIDs.ColourSpace
            };

            var formatChooser = new OutputFormatChooser("avi");


            controlList.Add(formatChooser);
            controlList.Add(_res);
            controlList.Add(_colourPropertyControl);

            // The pan and tilt features take _res, so _res has to be created above before these.
            _pan = new IntPropertyControl(new PanFeature(_res), null, previewControl)
            {
                Id = CommonPropertyIDs.Pan
            };

            _tilt = new IntPropertyControl(new TiltFeature(_res), null, previewControl)
            {
                Id = CommonPropertyIDs.Tilt
            };
            controlList.Add(_pan);
            controlList.Add(_tilt);

            return controlList;
        }

        private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
        {
            // Speed is set to 0 at build time, and only Gain gets a common property Id here.
            var controlList = new List<IBasePropertyControl>
            {
                new IntPropertyControl(new IntFeature("USB Traffic", QHYFireCamDLL.CONTROL_ID.CONTROL_USBTRAFFIC, false), null, previewControl),
                new IntPropertyControl(new IntFeature("Speed", QHYFireCamDLL.CONTROL_ID.CONTROL_SPEED, false), null, previewControl) {Value = 0},
                new IntPropertyControl(new IntFeature("Offset", QHYFireCamDLL.CONTROL_ID.CONTROL_OFFSET, false), null, previewControl),
                new IntPropertyControl(new IntFeature("Row Noise Red.", QHYFireCamDLL.CONTROL_ID.CONTROL_ROWNOISERE, false), null, previewControl),
                new IntPropertyControl(new IntFeature("Gain", QHYFireCamDLL.CONTROL_ID.CONTROL_GAIN, false), null, previewControl) { Id = CommonPropertyIDs.Gain }
            };



            // Exposure is entered in milliseconds on a logarithmic scale, and the wrapper below is
            // told the raw value is in milliseconds.
            var expF = new DoublePropertyControl(new DoubleFeature("Exposure (ms)", QHYFireCamDLL.CONTROL_ID.CONTROL_EXPOSURE, false), null, previewControl)
                           {
                               Logarithmic = true,
                               Id = CommonPropertyIDs.Exposure
                           };

            var expControl = new ExposureDoublePropertyControl(expF, RawExposureValueType.Milliseconds);
            controlList.Add(expControl);
            return controlList;
        }

        /// <summary>
        /// Options depend on the reported transfer-bit range and colour flag. Example: a colour
        /// camera with min 8 and max 16 gets six entries, RGB24, RGB48, RAW8, RAW8 debayer, RAW16,
        /// RAW16 debayer; a mono one gets MONO8 and MONO16. If min is not 8 and max is not 16 the
        /// list is empty and the enum value becomes null.
        /// </summary>
        private List<ColourSpace> GetColorSpaces()
        {
            var colourSpaces = new List<ColourSpace>();
            var maxbits = (int)QHYFireCamDLL.GetMaxValue(QHYFireCamDLL.CONTROL_ID.CONTROL_TRANSFERBIT);
            var minbits = (int)QHYFireCamDLL.GetMinValue(QHYFireCamDLL.CONTROL_ID.CONTROL_TRANSFERBIT);
            bool isColourCam = QHYFireCamDLL.IsColorCam();
            Tracer.Trace(LogLevel.Info, "QHY Camera reports : MinBitDepth {0}, MaxBitDepth {1}, IsColor {2}", minbits, maxbits, isColourCam);
            
            if (isColourCam)
            {
                if (minbits == 8)
                {
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.RGB, "RGB24", 1, 3, false, 8));
                }

                if (maxbits == 16)
                {
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.RGB, "RGB48", 2, 3, false, 16));
                }

                if (minbits == 8)
                {
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.RAW, "RAW8", 1, 1, false, 8));
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.RAW, "RAW8 (Debayer Preview)", 1, 1, false, 8) { Debayer = true });
                }

                if (maxbits == 16)
                {
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.RAW, "RAW16", 2, 1, false, 16));
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.RAW, "RAW16 (Debayer Preview)", 2, 1, false, 16) { Debayer = true });
                }
            }
            else
            {
                if (minbits == 8)
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.MONO, "MONO8", 1, 1, false, 8));

                if (maxbits == 16)
                    colourSpaces.Add(new ColourSpace(ColourSpaceId.MONO, "MONO16", 2, 1, false, 16));
            }
            return colourSpaces;
        }

        /// <summary>
        /// Maps the native Bayer id onto the matching colour-space id; any other value throws, so
        /// raw setup fails on an unrecognised pattern.
        /// </summary>
        private ColourSpaceId GetBayerPattern()
        {
            var pattern = QHYFireCamDLL.GetPattern();
            switch (pattern)
            {
                case QHYFireCamDLL.BAYER_ID.BAYER_GB:
                    return ColourSpaceId.BAYER_GB;
                case QHYFireCamDLL.BAYER_ID.BAYER_GR:
                    return ColourSpaceId.BAYER_GR;
                case QHYFireCamDLL.BAYER_ID.BAYER_BG:
                    return ColourSpaceId.BAYER_BG;
                case QHYFireCamDLL.BAYER_ID.BAYER_RG:
                    return ColourSpaceId.BAYER_RG;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Invalid BayerPattern value of {0} received", pattern));
            }
        }

        /// <summary>
        /// Ends the live mode started in SetupGrabThread.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            QHYFireCamDLL.StopLive();
        }

        protected override ICapturedFrame GrabFrame()
        {
            // Size is read on every grab, so a changed resolution applies to the next frame.
            var size = _res.GetSize();

            var frame = CreateFrame(size);
            QHYFireCamDLL.BeginLive();

            // Reads a Width x Height region whose origin is (pan, tilt) at the chosen bit depth
            // and planes; the native call writes into frame.Buffer bounded by frame.BufferSize.
            QHYFireCamDLL.GetROIImageData(_pan.Value, _tilt.Value, size.Width, size.Height, _colourPropertyControl.BitDepth, _colourPropertyControl.ColorPlanes, frame.Buffer, frame.BufferSize);
            // The timestamp is taken after the read returns, so it marks when the data arrived
            // rather than when the grab began.
            frame.Info.TimeStamp = HighResolutionDateTime.UtcNow;
            frame.Info.ExposureMs = _exposureControl.ExposureMs;
            frame.Info.CameraName = _name;
            frame.Info.SensorTemp = _temperatureControl.Value;

            return frame;
        }

        private BufferFrame CreateFrame(Size size)
        {
            return new BufferFrame(size.Width, size.Height, _colourPropertyControl, _frameSize);
               
        }

        protected override void SetupGrabThread()
        {
            // The sensor runs at maximum resolution; smaller selections are taken later as a
            // pan/tilt region of that full frame.
            var maxRes = _res.GetMaxSize();
            Tracer.Trace(LogLevel.Info, "Max Resolution for {0} reported as {1}x{2}", Name, maxRes.Width, maxRes.Height);
            QHYFireCamDLL.SetResolution(maxRes.Width, maxRes.Height);

            SetBitDepth(_colourPropertyControl.BitDepth);
            // Only raw spaces get a Bayer id; the current space's Id is replaced in place, so
            // afterwards it reports a pattern such as BAYER_RG instead of RAW.
            if (_colourPropertyControl.ColorSpaceId == ColourSpaceId.RAW)
            {
                _colourPropertyControl.GetCurrentColourSpace().Id = GetBayerPattern();
            }
            Tracer.Trace(LogLevel.Info, "Setting binning to 1,1");
            QHYFireCamDLL.SetBin(1, 1);
            Tracer.Trace(LogLevel.Info, "About to 'BeginLive'");
            QHYFireCamDLL.BeginLive();
            var size = _res.GetSize();
            Tracer.Trace(LogLevel.Info, "Further Info : Resolution = {0}x{1}, Pan={2}, Tilt={3}, BitDepth={4}, ColourPlanes={5}", size.Width, size.Height, _pan.Value, _tilt.Value, _colourPropertyControl.BitDepth, _colourPropertyControl.ColorPlanes);
            // Read after BeginLive and before any CreateFrame call, because CreateFrame passes
            // this length into each buffer.
            _frameSize = (uint)QHYFireCamDLL.GetMaxFrameLength();
            // A throwaway frame is built and disposed only to log the resulting buffer size.
            using (var frame = CreateFrame(size))
            {   
                Tracer.Trace(LogLevel.Info, "Testing frame size : got {0} bytes", frame.BufferSize);
            }

        }

        /// <summary>
        /// Does nothing when the camera lacks the transfer-bit control, and writes only when the
        /// requested depth differs from the current one.
        /// </summary>
        private void SetBitDepth(int depth)
        {
            if (QHYFireCamDLL.IsControlAvailable(QHYFireCamDLL.CONTROL_ID.CONTROL_TRANSFERBIT))
            {
                Tracer.Trace(LogLevel.Info, "Setting bit depth to {0}", depth);
                if (depth != QHYFireCamDLL.GetValue(QHYFireCamDLL.CONTROL_ID.CONTROL_TRANSFERBIT))
                {
                    QHYFireCamDLL.SetValue(QHYFireCamDLL.CONTROL_ID.CONTROL_TRANSFERBIT, depth);
                }
            }
        }

        private readonly string _name;
        private DoubleReadOnlyPropertyControl _temperatureControl;
        /// <summary>
        /// Enum feature over a fixed list of names; Value starts at the first name, or null for an
        /// empty list, and setting it is not checked against the list.
        /// </summary>
        public class EnumFeature : FeatureBase, IEnumFeature
        {
            private readonly List<string> _availableValues;

            public EnumFeature(string name, List<string> values) : base(name)
            {
                _availableValues = values;
                Value = values.FirstOrDefault();
            }
            public string Value { get; set; }
            public IEnumerable<string> GetAvailableValues()
            {
                return _availableValues;
            }
        }
    }
}
