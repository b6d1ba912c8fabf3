/*
 * Wraps a TIS.Imaging ICImagingControl as a camera proxy. The constructor opens the device named
 * in the tag data, GetControlsImpl builds grouped property controls from the camera's VCD property
 * items, and the grab-thread overrides run continuous live capture. SetupGrabThread picks a video
 * format that matches the chosen colour space and resolution, then subscribes
 * CameraOnImageAvailable. That handler copies each delivered buffer into a new frame and signals
 * an event. GrabFrame waits on the event and takes the pending frame under a lock, so only the
 * newest frame not yet taken is kept.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using TIS.Imaging;

#endregion

namespace RenreVia.Cameras.Dorrovan
{
    /// <summary>
    /// Frames pass from the library's image callback to GrabFrame through _frame, guarded by
    /// _frameLock and signalled by _frameEvent.
    /// </summary>
    internal class DorrovanCameraProxy : CameraProxyBase
    {
        private readonly ICImagingControl _camera;
        /// <summary>
        /// Holds the latest copied frame that GrabFrame has not yet taken. A newer frame releases
        /// and replaces it.
        /// </summary>
        private BufferFrame _frame;
        /// <summary>
        /// True when any video format's FourCC starts with BY or RGB. This decides whether Y800 and
        /// Y16 formats are offered as raw Bayer or as mono.
        /// </summary>
        private readonly bool _isColorCam;
        /// <summary>
        /// Assigned in GetVideoControls. The availability predicates of the white-balance and image
        /// controls read its ColourSpaceId, which is why GetControlsImpl builds the video controls
        /// first.
        /// </summary>
        private IColourSpaceControl _colorSpace;
        private BinPropertyControl _binning;
        private List<IBasePropertyControl> _whiteBalanceControls;
        /// <summary>
        /// Stops EnableDisableWhiteBalanceControls from re-entering itself if a Changed handler
        /// fires while it updates enable states.
        /// </summary>
        private bool _processingWb;
        /// <summary>
        /// Auto-reset, so each Set lets exactly one WaitOne in GrabFrame through.
        /// </summary>
        private readonly AutoResetEvent _frameEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written by setup, teardown and Dispose, and polled by the GrabFrame loop, which may run
        /// on another thread.
        /// </summary>
        private volatile bool _running;

        public DorrovanCameraProxy(DeviceTagData dtd)
            : base(dtd)
        {
            // Frames are taken through a sink, so the control does not draw them itself.
            _camera = new ICImagingControl {LiveDisplay = false};
            // The tag is the device name string set by the enumerator. If the tag is not a string,
            // the cast yields null and DeviceValid fails.
            _camera.Device = dtd.DeviceTag as string;
            if (!_camera.DeviceValid)
            {
                throw new Exception("Failed to open device " + dtd.DeviceName);
            }
            // For example, a camera offering "BY8 " and "Y800" counts as colour, while one
            // offering only "Y800" and "Y16 " counts as mono.
            _isColorCam = _camera.VideoFormats.Any(x => x.FrameType.FourCC.StartsWith("BY") || x.FrameType.FourCC.StartsWith("RGB"));
        }

        /// <summary>
        /// Live capture is stopped only while running. A failure there is logged rather than
        /// thrown, so the device is still detached, the control disposed and base disposal run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_running)
            {
                try
                {
                    _camera.LiveStop();
                    _running = false;
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Trying to close down Dorrovan camera.");
                }
            }
            _camera.Device = null;
            _camera.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Video controls are built first because that step assigns _colorSpace, which the
        /// white-balance and image predicates dereference.
        /// </summary>
        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            ControlMap res = new ControlMap();
            res.Add(CategoryNames.CaptureFormatAndArea, GetVideoControls(previewControl));
            res.Add(CategoryNames.CameraControls, GetCameraControls(previewControl));
            res.Add(CategoryNames.ImageControls, GetImageControls(previewControl));
            res.Add(CategoryNames.WhiteBalance, GetWhiteBalanceControls(previewControl));
            return res;
        }

        private List<IBasePropertyControl> GetWhiteBalanceControls(IPreviewControl previewControl)
        {
            List<IBasePropertyControl> result = new List<IBasePropertyControl>();
            // Find returns null when the camera has no white balance. The list then stays empty.
            var wb = _camera.VCDPropertyItems.Find(VCDGUIDs.VCDID_WhiteBalance);
            if (wb != null)
            {
                // White balance elements - AutoWB switch, and R, G and B gains
                foreach (VCDPropertyElement element in wb.Elements)
                {
                    // Each element becomes a control with no auto switch. It is available only
                    // while the chosen colour space is RGB.
                    var control = CreateControl(Utils.GetPropertyName(element), element, previewControl, null,
                        () => _colorSpace.ColourSpaceId == ColourSpaceId.RGB, VCDGUIDs.VCDID_WhiteBalance);
                    if (control != null) result.Add(control);
                }
            }
            // Reverses the element order in which the library listed them.
            result.Reverse();

            // Kept so later Changed events can revisit every white-balance control.
            _whiteBalanceControls = result;

            // Only discrete controls, such as the auto switch, get a handler, because their
            // changes alter which gains are writable.
            var discreteWbcs = _whiteBalanceControls.OfType<IDiscreteValuePropertyControl>().ToList();
            foreach (var dwbc in discreteWbcs)
            {
                // Need to know when WB type changes to update R,G and B gain enable states
                dwbc.Changed += WhiteBalanceDiscreteControlChanged;
            }
            // Sets the initial enable states before the controls are returned.
            EnableDisableWhiteBalanceControls();
            return result;
        }

        private void WhiteBalanceDiscreteControlChanged(object sender, EventArgs eventArgs)
        {
            EnableDisableWhiteBalanceControls();
        }

        private void EnableDisableWhiteBalanceControls()
        {
            if (_processingWb) return;
            _processingWb = true;

            // Each integer control here is assumed to wrap an IntFeature. It is enabled only while
            // that feature reports it can be written.
            foreach (var ipc in _whiteBalanceControls.OfType<IntPropertyControl>())
            {
                var f = ipc.MainFeature as IntFeature;
                ipc.SetEnabled(f.CheckCanWrite());
            }
            // Discrete controls built from switch elements wrap an OnOffFeature, not an
            // EnumFeature. The null check leaves their state unchanged.
            foreach (var epc in _whiteBalanceControls.OfType<DiscreteValuePropertyControl>())
            {
                var f = epc.MainFeature as EnumFeature;
                if (f != null)
                {
                    epc.SetEnabled(f.CheckCanWrite());
                }
            }

            // Cleared after all controls are updated, so the next Changed event runs the update
            // again.
            _processingWb = false;
        }

        private List<IBasePropertyControl> GetImageControls(IPreviewControl previewControl)
        {
            List<IBasePropertyControl> result = new List<IBasePropertyControl>();

            // GUIDs the camera lacks yield null and are dropped. The surviving controls keep this
            // array's order.
            var propertiesToReadFromCamera = new[]
            {
                VCDGUIDs.VCDID_ColorEnhancement,
                VCDGUIDs.VCDID_Highlightreduction,
                VCDGUIDs.VCDID_Denoise,
                VCDGUIDs.VCDID_ColorEnable,
                VCDGUIDs.VCDID_Brightness,
                VCDGUIDs.VCDID_Contrast,
                VCDGUIDs.VCDID_Hue,
                VCDGUIDs.VCDID_Saturation,
                VCDGUIDs.VCDID_Sharpness,
                VCDGUIDs.VCDID_Gamma
            };

            result.AddRange(
                propertiesToReadFromCamera
                    .Select(guid => CreateControl(guid, previewControl,
                        () => IsImageControlAvailable(guid, _colorSpace.ColourSpaceId)))
                    .Where(control => control != null)
            );

            return result;
        }

        /// <summary>
        /// Read directly from the device's own count of dropped frames.
        /// </summary>
        public override int BadFrameCount => _camera.DeviceCountOfFramesDropped;

        /// <summary>
        /// For example, Brightness in Mono returns true, Contrast in Mono returns false, and
        /// Contrast in RGB returns true.
        /// </summary>
        private bool IsImageControlAvailable(Guid guid, ColourSpaceId ColourSpaceId)
        {
            // Always offer brightness
            if (guid == VCDGUIDs.VCDID_Brightness)
            {
                return true;
            }

            // Otherwise show only if in colour
            return ColourSpaceId == ColourSpaceId.RGB;
        }

        private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
        {
            List<IBasePropertyControl> result = new List<IBasePropertyControl>();
            // These controls get no availability predicate, so they are offered in every colour
            // space.
            var propertiesToReadFromCamera = new[]
            {
                VCDGUIDs.VCDID_Iris,
                VCDGUIDs.VCDID_Focus,
                VCDGUIDs.VCDID_Zoom,
                VCDGUIDs.VCDID_Roll,
                VCDGUIDs.VCDID_Tilt,
                VCDGUIDs.VCDID_Pan,
                VCDGUIDs.VCDID_IRCutFilter
            };
            result
                .AddRange(propertiesToReadFromCamera
                    .Select(guid => CreateControl(guid, previewControl))
                    .Where(control => control != null)
                    .ToList());

            // Add gain control separately
            var gainControl = CreateControl(VCDGUIDs.VCDID_Gain, previewControl);
            if (gainControl != null)
            {
                result.Add(gainControl);
            }

            // Exposure is built from the whole property item rather than its Value element. It is
            // wrapped as a double control reporting raw values in seconds, with an auto switch.
            var exposureProperty = _camera.VCDPropertyItems.Find(VCDGUIDs.VCDID_Exposure);
            if (exposureProperty != null)
            {
                result.Add(new ExposureDoublePropertyControl(
                    new DoublePropertyControl(
                        new DoubleFeature(exposureProperty, null), 
                        new AutoSwitch(exposureProperty), 
                        previewControl), 
                    RawExposureValueType.Seconds, 
                    0d));
            }
            return result;
        }

        private List<IBasePropertyControl> GetVideoControls(IPreviewControl previewControl)
        {
            List<IBasePropertyControl> lst = new List<IBasePropertyControl>();
            // The chooser lists only the colour spaces GetColourSpaces could map from the camera's
            // FourCCs.
            _colorSpace = new ColourSpacePropertyControl(GetColourSpaces(), previewControl);

            // Binning is found by a fixed item GUID. When the camera lacks it, _binning stays null
            // and the resolution, pan and tilt features receive null.
            var bvc = _camera.VCDPropertyItems.OfType<VCDPropertyItem>().FirstOrDefault(x => x.ItemGUID == new Guid("{4F95A06D-9C15-407B-96AB-CF3FED047BA4}"));
            if (bvc != null)
            {
                IEnumFeature binFeature = new BinFeature(_camera, bvc, null);
                // Starts at a bin value of "1".
                _binning = new BinPropertyControl(binFeature, previewControl) { Value = "1" };
                lst.Add(_binning);
            }

            // The output format is always ".avi".
            lst.Add(new OutputFormatChooser(".avi"));
            lst.Add(_colorSpace);
            IEnumFeature resolutionFeature = new ResolutionFeature(_camera, _binning);

            var resolution = new DiscreteResolutionPropertyControl(resolutionFeature, _binning,
                previewControl);
            lst.Add(resolution);
            
            // The partial-scan offset X and Y elements become Pan and Tilt controls, tied to the
            // chosen resolution and binning.
            var panFeature = _camera.VCDPropertyItems.FindItem(VCDGUIDs.VCDID_PartialScanOffset);
            if (panFeature != null)
            {
                var panX = panFeature.FindElement(VCDGUIDs.VCDElement_PartialScanOffsetX);
                var panY = panFeature.FindElement(VCDGUIDs.VCDElement_PartialScanOffsetY);
                var panAc = panFeature.FindElement(VCDGUIDs.VCDElement_PartialScanAutoCenter);
                if (panX != null)
                {
                    lst.Add(
                        new IntPropertyControl(new PanFeature(panX, resolution, _binning), previewControl)
                        {
                            Id = CommonPropertyIDs.Pan
                        });
                }
                if (panY != null)
                {
                    lst.Add(
                        new IntPropertyControl(new TiltFeature(panY, resolution, _binning), previewControl)
                        {
                            Id = CommonPropertyIDs.Tilt
                        });
                }

                // AutoCenter needs to be off, or we end up with the wrong area
                // of the camera
                var autocen = panAc?.OfType<VCDSwitchProperty>().FirstOrDefault();
                // Written only when the switch exists, is available and is writable, so cameras
                // without it are left alone.
                if (autocen != null && autocen.Available && !autocen.ReadOnly)
                {
                    autocen.Switch = false;
                }
            }

            return lst;
        }

        /// <summary>
        /// Returns null when the camera has no item with this GUID, and callers drop it.
        /// </summary>
        private IBasePropertyControl CreateControl(Guid guid, IPreviewControl previewControl, Func<bool> availabilityPredicate = null)
        {
            var property = _camera.VCDPropertyItems.Find(guid);
            if (property == null)
            {
                return null;
            }

            return CreateControl(property, previewControl, guid, availabilityPredicate);
        }

        /// <summary>
        /// A property needs a Value element to get a control. The Auto element is optional and
        /// becomes the auto switch when present.
        /// </summary>
        private IBasePropertyControl CreateControl(VCDPropertyItem property, IPreviewControl previewControl, Guid guid,
            Func<bool> availabilityPredicate = null)
        {
            var valueElement = property?.FindElement(VCDGUIDs.VCDElement_Value);
            if (valueElement != null)
            {
                var autoElement = property.FindElement(VCDGUIDs.VCDElement_Auto);
                var autoSwitch = autoElement != null ? new AutoSwitch(autoElement) : null;
                return CreateControl(Utils.GetPropertyName(property), valueElement, previewControl, autoSwitch,
                    availabilityPredicate, guid);
            }

            return null;
        }

        /// <summary>
        /// Interfaces are tested in a fixed order: map strings, range, absolute value, then switch.
        /// An element offering both map strings and a range therefore becomes a discrete control.
        /// Only range controls receive an Id. Any exception is logged with the property name and
        /// rethrown.
        /// </summary>
        private static IBasePropertyControl CreateControl(PropertyName name, VCDPropertyElement element,
            IPreviewControl previewControl, AutoSwitch autoSwitch, Func<bool> availabilityPredicate, Guid guid)
        {
            try
            {
                if (element.OfType<VCDMapStringsProperty>().Any())
                {
                    return new DiscreteValuePropertyControl(new EnumFeature(name, element, availabilityPredicate),
                        previewControl, false);
                }

                if (element.OfType<VCDRangeProperty>().Any())
                {
                    return new IntPropertyControl(new IntFeature(name, element, availabilityPredicate), autoSwitch,
                            previewControl)
                    {
                        Id = GetId(guid)
                    };
                }

                if (element.OfType<VCDAbsoluteValueProperty>().Any())
                {
                    return new DoublePropertyControl(new DoubleFeature(name, element, availabilityPredicate), autoSwitch,
                        previewControl);
                }

                if (element.OfType<VCDSwitchProperty>().Any())
                {
                    return new DiscreteValuePropertyControl(new OnOffFeature(name, element, availabilityPredicate),
                        previewControl, false);
                }

                // Returns null when no known interface matches, and callers filter that out.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Creating control for " + name);
                throw;
            }
        }

        /// <summary>
        /// Maps the four GUIDs to common ids. Any other GUID gets 0, for example Sharpness.
        /// </summary>
        private static CommonPropertyIDs GetId(Guid controlGuid)
        {
            if (controlGuid == VCDGUIDs.VCDID_Gain)
            {
                return CommonPropertyIDs.Gain;
            }
            if (controlGuid == VCDGUIDs.VCDID_Gamma)
            {
                return CommonPropertyIDs.Gamma;
            }
            if (controlGuid == VCDGUIDs.VCDID_Brightness)
            {
                return CommonPropertyIDs.Brightness;
            }
            if (controlGuid == VCDGUIDs.VCDID_Contrast)
            {
                return CommonPropertyIDs.Contrast;
            }

            return 0;
        }

        /// <summary>
        /// Duplicate FourCCs across resolutions collapse to one. Unmapped ones are dropped, and the
        /// rest are sorted by bit depth, so RAW8 or MONO8 (8) precede RAW16 or MONO16 (16). OrderBy
        /// is stable, so RGB24 and RGB32 keep their source order.
        /// </summary>
        private IEnumerable<ColourSpace> GetColourSpaces()
        {
            return _camera.VideoFormats.Select(x => x.FrameType.FourCC)
                .Distinct()
                .Select(MakeColourSpaceForFourCC)
                .Where(colourSpace => colourSpace != null)
                .OrderBy(x => x.BitDepth);
        }

        private ColourSpace MakeColourSpaceForFourCC(string fourcc)
        {
            Logger.Info("Camera supports colour space: " + fourcc);
            switch (fourcc)
            {
                case "RGB24":
                    {
                        return new ColourSpace(ColourSpaceId.RGB, fourcc, 1, 3, false, 8);
                    }
                case "RGB32":
                    {
                        return new ColourSpace(ColourSpaceId.RGB, fourcc, 1, 4, false, 8);
                    }
                case "Y800":
                    {
                        // On a colour camera, 8-bit single-channel data is exposed as raw Bayer
                        // using the device's start pattern.
                        if (_isColorCam)
                        {
                            return new ColourSpace(GetBayerPattern(), "RAW8", 1, 1, false, 8);
                        }
                        return new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8);
                    }
                // The trailing space pads the code to four characters, as FourCC codes are.
                case "Y16 ":
                    {
                        if (_isColorCam)
                        {
                            return new ColourSpace(GetBayerPattern(), "RAW16", 2, 1, false, 16);
                        }
                        return new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16);
                    }
                default:
                    {
                        Logger.Info("Colour space " + fourcc + " unhandled.");
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Each of the four start patterns maps to one Bayer id as listed. Any other value throws.
        /// </summary>
        private ColourSpaceId GetBayerPattern()
        {
            switch (_camera.DeBayerStartPattern)
            {
                case DeBayerStartPatterns.BayerGBRG:
                    {
                        return ColourSpaceId.Bayer_RGGB;
                    }
                case DeBayerStartPatterns.BayerBGGR:
                    {
                        return ColourSpaceId.Bayer_GRBG;
                    }
                case DeBayerStartPatterns.BayerRGGB:
                    {
                        return ColourSpaceId.Bayer_GBRG;
                    }
                case DeBayerStartPatterns.BayerGRBG:
                    {
                        return ColourSpaceId.Bayer_BGGR;
                    }
            }
            throw new ArgumentOutOfRangeException();
        }


        /// <summary>
        /// Clearing _running makes the GrabFrame loop exit within one 1000 ms wait. Unsubscribing
        /// stops further frame copies.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            _camera.LiveStop();
            _running = false;
            _camera.ImageAvailable -= CameraOnImageAvailable;
        }

        private readonly object _frameLock = new object();

        /// <summary>
        /// Waits in one-second slices so it notices when _running is cleared. It returns null once
        /// capture has stopped.
        /// </summary>
        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            while (_running)
            {
                if (_frameEvent.WaitOne(1000))
                {
                    BufferFrame res;
                    lock (_frameLock)
                    {
                        res = _frame;
                        _frame = null;
                    }

                    // Only RGB frames are flipped. Mono and raw frames are returned as delivered.
                    if (res != null && _colourSpaceInfo.ColourSpaceId == ColourSpaceId.RGB)
                    {
                        // Dorrovan cameras save from the bottom up we have to flip them vertical
                        res.FlipVertical();
                    }

                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Stops any running live video, then selects the video format, installs the sink, sets the
        /// highest frame rate and starts continuous capture.
        /// </summary>
        protected override void SetupGrabThread()
        {
            try
            {
                // if it is already live, cancel things
                if (_camera.LiveVideoRunning)
                {
                    Logger.Info("Live video running in setupgrabthread, stopping it");
                    _camera.LiveStop();
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Stopping live video running");
            }

            // Without a binning control, or with none chosen, binning is taken as 1.
            int bin = _binning?.Bin ?? 1;

            // Converts the chosen colour-space name back to the camera FourCC. The chooser is
            // assumed to hold an IDiscreteValuePropertyControl.
            string targetFourCC = FourCCFrom(((IDiscreteValuePropertyControl)_colourControl).Value);

            Size res = _resolutionControl.GetSize();
            // Needs an exact match on width, height and FourCC. Otherwise the available formats
            // are logged and setup throws.
            var format = _camera.VideoFormats.FirstOrDefault(x => x.Width == res.Width && x.Height == res.Height && x.FrameType.FourCC == targetFourCC);
            if (format == null)
            {
                Logger.Error($"Cannot find video format to match {res.Width}x{res.Height} {targetFourCC}");
                Logger.Info("Available video formats are:");
                foreach (var vf in _camera.VideoFormats)
                {
                    Logger.Info($"{vf.Width}x{vf.Height} {vf.FrameType.FourCC}");
                }
                throw new InvalidOperationException($"Cannot find matching mode on camera for {res.Width}x{res.Height} {targetFourCC}");
            }

            // For example, with bin 2 the format string gets " [Binning 2x]" appended.
            if (bin > 1)
            {
                _camera.VideoFormat = (string)format + $" [Binning {bin}x]";
            }
            else
            {
                _camera.VideoFormat = (string)format;
            }
            _camera.MemoryCurrentGrabberColorformat = ICImagingControlColorformats.ICY800;
            // SnapMode is off, so the sink keeps receiving frames rather than waiting for snap
            // requests.
            var frameHandler = new FrameHandlerSink(format.FrameType);
            frameHandler.SnapMode = false;
            _camera.Sink = frameHandler;
            _camera.LiveDisplay = false;
            if (_camera.DeviceFrameRateAvailable)
            {
                // Uses the highest frame rate the device lists.
                _camera.DeviceFrameRate = _camera.DeviceFrameRates.Max();
            }

            _camera.LiveCaptureContinuous = true;
            // _running is set before starting so GrabFrame does not exit at once. The handler is
            // attached only after LiveStart, so frames delivered before that are not copied.
            _running = true;
            _camera.LiveStart();
            _camera.LivePause = false;
            _camera.ImageAvailable += CameraOnImageAvailable;
        }

        /// <summary>
        /// Inverse of the names chosen in MakeColourSpaceForFourCC. For example, "RAW16" and
        /// "MONO16" both give "Y16 ". Unknown names throw.
        /// </summary>
        private string FourCCFrom(string value)
        {
            switch (value)
            {
                case "RGB32":
                case "RGB24":
                    return value;
                case "MONO8":
                case "RAW8":
                    return "Y800";
                case "MONO16":
                case "RAW16":
                    return "Y16 ";
                default:
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
        }

        /// <summary>
        /// Copies BytesPerLine × Lines bytes. For example, 1280 × 960 gives 1,228,800 bytes. Any
        /// pending frame GrabFrame has not taken is released and replaced, so a slow consumer sees
        /// only the newest frame.
        /// </summary>
        private unsafe void CameraOnImageAvailable(object sender, ICImagingControl.ImageAvailableEventArgs imageAvailableEventArgs)
        {
            var frame = CreateFrame(binning: _binning?.Bin);
            frame.CopyFrom(new IntPtr(imageAvailableEventArgs.ImageBuffer.Ptr), imageAvailableEventArgs.ImageBuffer.BytesPerLine * imageAvailableEventArgs.ImageBuffer.Lines);
            lock (_frameLock)
            {
                _frame?.Release();
                _frame = frame;
                _frameEvent.Set();
            }
        }
    }
}
