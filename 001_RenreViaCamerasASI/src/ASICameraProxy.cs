/*
 * Wraps one ASI SDK camera as a capture device for the base camera framework. It opens the camera
 * by its device tag, builds grouped property controls from the SDK's controls, and runs a
 * background grab thread. That thread switches between continuous video capture and single
 * exposures, depending on exposure length, auto exposure and a compatibility check. It fetches
 * each frame with a timeout derived from the exposure and hands it to GrabFrame through a one-slot
 * buffer guarded by _frameLock and signalled by _frameReadyEvent. GetControlsImpl has to run
 * before SetupGrabThread, because the grab path uses the bin, exposure, pan and temperature
 * controls it creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;
using RenreVia.Base.Utilities;
using AlvaRa.ASISDK;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    /// <summary>
    /// The core of the class is the hand-off between the private grab thread, which produces
    /// frames, and GrabFrame, which consumes them. The overridden hooks either start that thread,
    /// drain it or stop it.
    /// </summary>
    public class ASICameraProxy : CameraProxyBase
    {
        private BinPropertyControl _bin;
        /// <summary>
        /// The single pending frame. The grab thread writes it and GrabFrame takes it, both under
        /// _frameLock. A newer frame that arrives before the old one is taken replaces it, and the
        /// old one is released and counted as dropped.
        /// </summary>
        private BufferFrame _frame;
        private readonly object _frameLock = new object();
        /// <summary>
        /// Manual-reset, so once set it stays visible to every check in the grab loop and to the
        /// WaitAny in GrabFrame. Only StartGrabThread clears it.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset, so each Set releases exactly one waiting GrabFrame call, matching the one
        /// frame placed in the slot.
        /// </summary>
        private readonly AutoResetEvent _frameReadyEvent = new AutoResetEvent(false);
        private Thread _thread;
        /// <summary>
        /// Frames lost inside this proxy: overwritten before consumption or timed out while
        /// fetching. BadFrameCount adds this to the SDK's own count, and SetupGrabThread resets it
        /// to zero.
        /// </summary>
        private int _droppedFrames;
        private ExposureDoublePropertyControl _exposureControl;
        private FlipFeature _flipFeature;
        /// <summary>
        /// Control types that are either given dedicated controls by the other builder methods or
        /// kept out of the UI. GetMiscControls skips every type in this list and turns each
        /// remaining SDK control into a generic control.
        /// </summary>
        private readonly ASICameraDll.ControlType[] _explictControls = {
                        ASICameraDll.ControlType.Temperature,
                        ASICameraDll.ControlType.Overclock,
                        ASICameraDll.ControlType.BandwidthOverload,
                        ASICameraDll.ControlType.WhiteBalanceBlue,
                        ASICameraDll.ControlType.WhiteBalanceRed,
                        ASICameraDll.ControlType.Brightness,
                        ASICameraDll.ControlType.Gain,
                        ASICameraDll.ControlType.Gamma,
                        ASICameraDll.ControlType.Exposure,
                        ASICameraDll.ControlType.Flip,
                        ASICameraDll.ControlType.HighSpeedMode,
                        ASICameraDll.ControlType.CoolerPowerPerc,
                        ASICameraDll.ControlType.CoolerOn,
                        ASICameraDll.ControlType.TargetTemp,
                        ASICameraDll.ControlType.HardwareBin
                    };

        private readonly Camera _camera;
        private readonly float _pixSize;

        private DoubleReadOnlyPropertyControl _tempControl;
        /// <summary>
        /// Caches the sensor temperature for five seconds, so SetFrameInfo does not query the
        /// camera for every frame. It is null when no available temperature control existed at
        /// GetControlsImpl time.
        /// </summary>
        private CachedItem<double> _sensorTemp;
        private readonly string _camName;
        /// <summary>
        /// Created only for non-USB3 cameras. While it is null, the grab loop never routes frames
        /// through the split-frame filter.
        /// </summary>
        private DiscardSplitFramesFeature _discardSplitFrames;
        /// <summary>
        /// True while the camera is in continuous video capture, false while it takes single
        /// exposures. EnterCorrectMode sets it on each grab-loop iteration.
        /// </summary>
        private bool _videoMode;
        private IntPropertyControl _wbb;
        private IntPropertyControl _wbr;
        private IntPropertyControl _gain;
        private IValuePropertyControl _turboUsb;
        /// <summary>
        /// Captured from the resolution control in SetupGrabThread. Every frame buffer allocated by
        /// ActualGrabFrame uses this width and height.
        /// </summary>
        private Size _size;
        /// <summary>
        /// Exposure in milliseconds, read once per grab-loop iteration. The mode decision, the
        /// fetch timeout and the frame's ExposureMs all then use the same value, even if the
        /// control changes mid-frame.
        /// </summary>
        private double _currentExposure;
        private bool _vertFlip;
        private bool _horizFlip;
        /// <summary>
        /// Created in SetupGrabThread and disposed and nulled in StopGrabThread and Dispose. The
        /// null-conditional calls there cover the case where one has already run.
        /// </summary>
        private FrameFilterQueue _frameQueue;
        private ExposureIntFeature _exposureFeature;
        private IntReadOnlyPropertyControl _coolerControl;
        private PanFeature _panFeature;
        private TiltFeature _tiltFeature;
        private IntPropertyControl _panControl;
        private IntPropertyControl _tiltControl;
        private ResolutionPropertyControl _resolutionPropertyControl;
        private IntPropertyControl _targetTempControl;
        private OnOffFeature _coolerOnOffFeature;
        private ColourSpacePropertyControl _colourSpacePropertyControl;
        /// <summary>
        /// Serialises start and stop of video capture between the grab thread and the
        /// exposure-restart handler, so a restart cannot interleave with a mode switch.
        /// </summary>
        private readonly object _videoRestartLock = new object();
        /// <summary>
        /// Set at the start of Dispose so that BadFrameCount and AdditionalStatus return early
        /// instead of querying a camera that is being closed.
        /// </summary>
        private bool _disposing;

        /// <summary>
        /// The device tag is cast to int to look up the SDK camera. A missing camera throws
        /// CameraException before anything is opened. Pixel size and name are cached here and later
        /// copied into every frame's info.
        /// </summary>
        public ASICameraProxy(DeviceTagData dtd) : base(dtd)
        {
            _camera = ASICameras.GetCamera((int)dtd.DeviceTag);
            if (_camera == null)
            {
                throw new CameraException("Camera not found - has it been disconnected?");
            }
            _camera.OpenCamera();
            _pixSize = (float)_camera.PixelSize;
            _camName = _camera.Name;
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_frameQueue")]
        protected override void Dispose(bool disposing)
        {
            try
            {
                _disposing = true;
                Logger.Info("Closing ZWO Camera due to Dispose of Proxy");

                StopGrabThread();

                _camera.CloseCamera();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Disposing of ZWO camera");
            }

            _frameQueue?.Dispose();
            _frameQueue = null;
            _frameReadyEvent.Dispose();
            _stopEvent.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stops the grab thread synchronously. StopGrabThread waits up to two seconds for the
        /// thread to exit.
        /// </summary>
        protected override void BeginStopPreview()
        {
            StopGrabThread();
        }

        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            // Order matters. GetCameraControls runs first because it creates _flipFeature, which
            // the pan and tilt features built in GetVideoControls receive. It also creates
            // _tempControl on uncooled cameras, while GetCoolerControls sets it on cooled ones.
            Logger.LogStart();
            var cameraControls = GetCameraControls(previewControl);
            var controls = new ControlMap
            {
                {CategoryNames.CaptureFormatAndArea, GetVideoControls(previewControl)},
                { CategoryNames.CameraControls, cameraControls },
                { CategoryNames.ImageControls, GetImageControls(previewControl) },
                { CategoryNames.ThermalControls, GetCoolerControls(previewControl) },
                { CategoryNames.MiscControls, GetMiscControls(previewControl) }
            };

            // Built only after every group exists, because either builder may have assigned
            // _tempControl. For example, on a cooled camera with an available temperature control
            // this produces a five-second cache. Otherwise it stays null.
            _sensorTemp = _tempControl != null && _tempControl.Available
                ? new CachedItem<double>(() => _tempControl.Value, TimeSpan.FromSeconds(5))
                : null;
            // Reads the flip setting once up front, so the flip flags are correct for the first
            // frame even if the flip control never changes.
            UpdateColourSpaceFlip();
            Logger.LogEnd();
            return controls;
        }

        private List<IBasePropertyControl> GetVideoControls(IPreviewControl previewControl)
        {
            var controls = new List<IBasePropertyControl>();

            // The bin control is created first because the pan, tilt and resolution controls all
            // take it as input.
            _bin = new BinPropertyControl(new BinFeature(_camera), previewControl);
            _panFeature = new PanFeature(_bin, _flipFeature, _camera);
            _panControl = new IntPropertyControl(_panFeature, null, previewControl) { Id = CommonPropertyIDs.Pan };
            // When the pan feature changes its own value, the UI control is refreshed so it shows
            // the new position.
            _panFeature.ValueChangedInternally += (sender, args) =>
            {
                _panControl.Refresh();
            };
            controls.Add(_panControl);

            _tiltFeature = new TiltFeature(_bin, _flipFeature, _camera);
            _tiltControl = new IntPropertyControl(_tiltFeature, null, previewControl) { Id = CommonPropertyIDs.Tilt };
            _tiltFeature.ValueChangedInternally += (sender, args) =>
            {
                _tiltControl.Refresh();
            };
            controls.Add(_tiltControl);

            var oi = new OutputFormatChooser("avi");
            controls.Add(oi);
            controls.Add(_bin);

            _resolutionPropertyControl = new ResolutionPropertyControl(
                                                 previewControl, _bin,
                                                 _camera);
            controls.Add(_resolutionPropertyControl);

            // The same list supplies the names for the enum feature and the full ColourSpace
            // objects for the control, so entries line up by position.
            var colorSpaceCs = GetColorSpaces();
            _colourSpacePropertyControl = new ColourSpacePropertyControl(
                new EnumFeature(ControlNames.ColourSpace,
                    colorSpaceCs.Select(x => x.Name).ToList()),
                colorSpaceCs,
                previewControl)
            { Id = CommonPropertyIDs.ColourSpace };

            controls.Add(_colourSpacePropertyControl);

            return controls;
        }

        protected override void RefreshAutoControls()
        {
            // Refreshes the controls whose values the camera can change by itself, such as auto
            // exposure, gain, white balance and cooler power.
            try
            {
                Refresh(_exposureControl);
                Refresh(_gain);
                Refresh(_wbr);
                Refresh(_wbb);
                Refresh(_turboUsb);
                Refresh(_coolerControl);
            }
            catch (ASICameraException ex)
            {
                // Disconnect-type errors are only logged here, because the grab thread raises the
                // disconnected event for them. Any other SDK error propagates to the caller.
                if (ex.ErrorCode == ASICameraDll.ErrorCode.ErrorCameraClosed ||
                    ex.ErrorCode == ASICameraDll.ErrorCode.ErrorInvalidID)
                {
                    Logger.Warn((Exception) ex, "Error from ZWO control refresh", null, false);
                }
                else
                {
                    throw;
                }
            }
        }

        private List<IBasePropertyControl> GetImageControls(IPreviewControl previewControl)
        {
            var controls = new List<IBasePropertyControl>();
            // White balance exists only on colour cameras, so _wbb and _wbr stay null on mono
            // cameras.
            if (_camera.IsColor)
            {
                controls.Add(_wbb = new IntPropertyControl(
                                 new IntFeature(ControlNames.WBBlue, _camera.GetControl(ASICameraDll.ControlType.WhiteBalanceBlue)),
                                 previewControl)
                             { Id = CommonPropertyIDs.WhiteBalanceBlue });
                controls.Add(_wbr = new IntPropertyControl(
                                 new IntFeature(ControlNames.WBRed, _camera.GetControl(ASICameraDll.ControlType.WhiteBalanceRed)),
                                 previewControl)
                             { Id = CommonPropertyIDs.WhiteBalanceRed });
            }

            controls.Add(new IntPropertyControl(
                             new IntFeature(ControlNames.Brightness, _camera.GetControl(ASICameraDll.ControlType.Brightness)),
                             previewControl)
                         { Id = CommonPropertyIDs.Brightness });
            controls.Add(new IntPropertyControl(
                             new IntFeature(ControlNames.Gamma, _camera.GetControl(ASICameraDll.ControlType.Gamma)),
                             previewControl)
                         { Id = CommonPropertyIDs.Gamma });

            return controls;
        }

        private List<IBasePropertyControl> GetMiscControls(IPreviewControl previewControl)
        {
            var controls = new List<IBasePropertyControl>();
            // Each remaining SDK control becomes a UI control. For example, a control ranging from
            // 0 to 1 becomes an on/off switch, while one ranging from 0 to 100 becomes an integer
            // control.
            foreach (var control in _camera.Controls.Where(x => !_explictControls.Contains(x.ControlType)))
            {
                if (control.MinValue == 0 && control.MaxValue == 1)
                {
                    controls.Add(new DiscreteValuePropertyControl(
                                        new OnOffFeature(
                                                new PropertyName(control.Name), 
                                                control), 
                                        previewControl, false));
                }
                else
                {
                    controls.Add(new IntPropertyControl(
                        new IntFeature(
                                new PropertyName(control.Name),
                                control
                            ),
                            previewControl));
                }
            }

            // An ST4 control is appended only when the camera reports an ST4 port.
            if (_camera.HasST4)
            {
                controls.Add(new ASIST4Control(_camera));
            }

            return controls;
        }
 
        private List<IBasePropertyControl> GetCoolerControls(IPreviewControl previewControl)
        {
            var controls = new List<IBasePropertyControl>();
            // On cooled cameras the temperature control lives in the thermal group.
            // _coolerControl, _targetTempControl and _coolerOnOffFeature are kept in fields
            // because AdditionalStatus reads them. On uncooled cameras they stay null.
            if (_camera.HasCooler)
            {
                var fanFeature = new OnOffFeature(ControlNames.Fan, _camera.GetControl(ASICameraDll.ControlType.Fan));
                controls.Add(new DiscreteValuePropertyControl(fanFeature, previewControl, false)
                { ToolTip = "Only some cooled ZWO cameras can turn off the fan."});

                _tempControl =
                    new DoubleReadOnlyPropertyControl(
                            new TemperatureFeature(
                                    _camera.GetControl(ASICameraDll.ControlType.Temperature)),
                            previewControl)
                        { Id = CommonPropertyIDs.Temperature };
                controls.Add(_tempControl);

                _coolerControl = new IntReadOnlyPropertyControl(
                        new IntFeature(ControlNames.CoolerPower, _camera.GetControl(ASICameraDll.ControlType.CoolerPowerPerc)), 
                        previewControl);
                controls.Add(_coolerControl);

                _targetTempControl = new IntPropertyControl(
                                new IntFeature(ControlNames.TargetTemperature, _camera.GetControl(ASICameraDll.ControlType.TargetTemp)),
                                previewControl);
                controls.Add(_targetTempControl);
                _coolerOnOffFeature = new OnOffFeature(ControlNames.Cooler, _camera.GetControl(ASICameraDll.ControlType.CoolerOn));
                controls.Add(new DiscreteValuePropertyControl(_coolerOnOffFeature, previewControl, false));
            }
            return controls;
        }
        private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
        {
            var controls = new List<IBasePropertyControl>();
            // Uncooled cameras still report sensor temperature, so the temperature control is
            // placed in this group instead of the thermal one.
            if (!_camera.HasCooler)
            {
                _tempControl =
                    new DoubleReadOnlyPropertyControl(
                            new TemperatureFeature(
                                _camera.GetControl(ASICameraDll.ControlType.Temperature)),
                            previewControl)
                    { Id = CommonPropertyIDs.Temperature };
                controls.Add(_tempControl);
            }

            // Split-frame discarding is offered only when the camera is not a USB3 model.
            if (!_camera.IsUSB3Camera)
            {
                _discardSplitFrames = new DiscardSplitFramesFeature();
                controls.Add(new DiscreteValuePropertyControl(_discardSplitFrames, previewControl, false)
                {
                    ToolTip =
                        "Split frames are usually caused by the Turbo USB parameter being set too high.\r\nIf turning down that parameter fails to fix the problem, try turning this setting to 'On'"
                });
            }

            var hardwareBin = _camera.GetControl(ASICameraDll.ControlType.HardwareBin);
            // Hardware binning is shown only when its range allows more than one value. For
            // example, min 0 and max 0 hides it, while min 0 and max 1 shows it.
            if (hardwareBin != null && hardwareBin.MaxValue > hardwareBin.MinValue)
            {
                controls.Add(new DiscreteValuePropertyControl(new OnOffFeature(ControlNames.HardwareBinning, hardwareBin), previewControl, true));
            }
            controls.Add(new DiscreteValuePropertyControl(new OnOffFeature(ControlNames.HighSpeedMode, _camera.GetControl(ASICameraDll.ControlType.HighSpeedMode)), previewControl, false));
            controls.Add(new IntPropertyControl(
                                new IntFeature(ControlNames.Overclock,
                                          _camera.GetControl(ASICameraDll.ControlType.Overclock)),
                                previewControl));
            controls.Add(_turboUsb = new IntPropertyControl(
                                            new IntFeature(ControlNames.TurboUSB,
                                                      _camera.GetControl(ASICameraDll.ControlType.BandwidthOverload)),
 previewControl));
            // The flip feature is stored because pan, tilt and the flip flags depend on it. Its
            // Changed event refreshes _horizFlip and _vertFlip.
            _flipFeature = new FlipFeature(_camera.GetControl(ASICameraDll.ControlType.Flip));
            var flip = new DiscreteValuePropertyControl(_flipFeature, previewControl, false);
            flip.Changed += FlipControlOnChanged;
            controls.Add(flip);

            controls.Add(_gain = new IntPropertyControl(
                                     new IntFeature(ControlNames.Gain,
                                               _camera.GetControl(ASICameraDll.ControlType.Gain)),
                                     previewControl)
                                 { Id = CommonPropertyIDs.Gain });

            _exposureFeature = new ExposureIntFeature(ControlNames.Exposure,
                        _camera.GetControl(ASICameraDll.ControlType.Exposure));
            // When the exposure feature asks for a capture restart, the handler below restarts
            // video or aborts a running still exposure.
            _exposureFeature.VideoRestartRequested += ExposureFeatureOnVideoRestartRequested;
            _exposureControl = new ExposureDoublePropertyControl(new IntAsDoublePropertyControl(_exposureFeature, previewControl, 1000 * 1000) { Id = CommonPropertyIDs.Exposure, Logarithmic = true, DisplayScaling = 1000 }, RawExposureValueType.UsMinus6, 0.001);
            // The initial value is assigned before the Changed handler is attached, so this
            // assignment does not invoke ExposureControlOnChanged.
            _exposureControl.Value = 0.05;
            controls.Add(_exposureControl);
            _exposureControl.Changed += ExposureControlOnChanged;
            return controls;
        }

        private void FlipControlOnChanged(object sender, EventArgs eventArgs)
        {
            UpdateColourSpaceFlip();
        }

        /// <summary>
        /// The flip feature returns a (horizontal, vertical) pair. ActualGrabFrame applies these
        /// flags to raw frames, and GetResolvedColourSpace passes them to AdjustForFlip.
        /// </summary>
        private void UpdateColourSpaceFlip()
        {
            var tuple = _flipFeature.GetFlipStatus();
            _horizFlip = tuple.Item1;
            _vertFlip = tuple.Item2;
        }

        private void ExposureFeatureOnVideoRestartRequested(object sender, EventArgs eventArgs)
        {
            try
            {
                // In video mode, capture is stopped and restarted under _videoRestartLock so the
                // grab thread's own start and stop calls cannot interleave. In still mode only a
                // running exposure is aborted, and the grab loop starts the next one.
                if (_videoMode)
                {
                    lock (_videoRestartLock)
                    {
                        _camera.StopVideoCapture();
                        _camera.StartVideoCapture();
                        SetFrameStartTime();
                    }
                }
                else
                {
                    var status = _camera.ExposureStatus;
                    // Need to restart exposure
                    if (status == ASICameraDll.ExposureStatus.ExpWorking)
                    {
                        _camera.StopExposure();
                        SetFrameStartTime();
                    }
                }
            }
            finally
            {
                // Runs in finally so the feature always learns the restart is over, even if the
                // SDK call throws.
                _exposureFeature.RestartComplete();
            }
        }

        private void ExposureControlOnChanged(object sender, EventArgs eventArgs)
        {
        }

        private List<ColourSpace> GetColorSpaces()
        {
            var res = new List<ColourSpace>();
            var isColour = _camera.IsColor;
            // One entry per supported SDK image type. For example, a colour camera supporting RAW8
            // and RGB24 yields a Bayer "RAW8" entry and an "RGB24" entry, while RAW8 on a mono
            // camera is listed as "MONO8".
            if (_camera.SupportedImageTypes.Contains(ASICameraDll.ImageType.IMG_RAW8))
            {
                res.Add(isColour
                            ? new ColourSpace(GetRawColorSpace(), "RAW8", 1, 1, false, 8)
                            : new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8));
            }
            if (_camera.SupportedImageTypes.Contains(ASICameraDll.ImageType.IMG_RGB24) && isColour)
            {
                res.Add(new ColourSpace(ColourSpaceId.RGB, "RGB24", 1, 3, false, 8));
            }

            if (_camera.SupportedImageTypes.Contains(ASICameraDll.ImageType.IMG_Y8))
            {
                res.Add(new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8));
            }

            if (_camera.SupportedImageTypes.Contains(ASICameraDll.ImageType.IMG_RAW16))
            {
                // 16-bit entries carry the camera's ADU bit depth as their effective depth, so
                // consumers can tell how many of the 16 bits hold data.
                res.Add(
                    isColour
                        ? new ColourSpace(GetRawColorSpace(), "RAW16", 2, 1, false, 16) {EffectiveBitDepth = _camera.ADUBitDepth}
                        : new ColourSpace(GetRawColorSpace(), "MONO16", 2, 1, false, 16) {EffectiveBitDepth = _camera.ADUBitDepth});
            }
            
            return res;
        }

        /// <summary>
        /// Mono cameras always get Mono. Colour cameras map the SDK Bayer pattern to the matching
        /// Bayer id, for example BayerRG to Bayer_RGGB. An unknown pattern throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ColourSpaceId GetRawColorSpace()
        {
            if (!_camera.IsColor)
            {
                return ColourSpaceId.Mono;
            }
            switch (_camera.BayerPattern)
            {
                case ASICameraDll.BayerPattern.BayerRG:
                    return ColourSpaceId.Bayer_RGGB;
                case ASICameraDll.BayerPattern.BayerBG:
                    return ColourSpaceId.Bayer_BGGR;
                case ASICameraDll.BayerPattern.BayerGR:
                    return ColourSpaceId.Bayer_GRBG;
                case ASICameraDll.BayerPattern.BayerGB:
                    return ColourSpaceId.Bayer_GBRG;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void SetupGrabThread()
        {
            _droppedFrames = 0;
            // The resolution, the bin value and the image type derived from the colour control
            // text together program the sensor's capture area before any frame is fetched.
            _size = _resolutionControl.GetSize();
            _camera.CaptureAreaInfo = new CaptureAreaInfo(_size, _bin.Bin, GetImageType());

            // Starts from still mode so that EnterCorrectMode, which needs the new queue, decides
            // whether to enter video. With _currentExposure still at 0 on the first run, the test
            // 0 < 500 selects video.
            _videoMode = false;
            _frameQueue = new FrameFilterQueue();
            EnterCorrectMode();
            StartGrabThread();
            _panControl.Refresh();
            // _tempControl is non-null here because one of the two control builders always assigns
            // it.
            _tempControl.Refresh();
        }

        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            // WaitAny returns the lowest signalled index, so if a frame and a stop are both
            // pending, the frame is still taken. Null is returned only when stop alone is
            // signalled.
            if (WaitHandle.WaitAny(new WaitHandle[] { _frameReadyEvent, _stopEvent }) == 1) return null; // If the stopEvent is ready, we need to stop now

            BufferFrame frame;
            // The frame is taken out of the slot under the lock, so the grab thread cannot release
            // or replace it after this point. The caller now owns it.
            lock (_frameLock)
            {
                frame = _frame;
                _frame = null;
            }

            SetFrameInfo(frame);

            return frame;
        }

        protected override void TearDownGrabThrad()
        {
            try
            {
                // Stops video capture only if it is active. Any error is logged, and _videoMode is
                // cleared so the next setup begins in still mode.
                if (_videoMode)
                {
                    StopVideoCapture();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Tearing down ZWO grab thread");
            }

            _videoMode = false;
        }

        private void StopVideoCapture()
        {
            lock (_videoRestartLock)
            {
                _camera.StopVideoCapture();
            }
        }

        private void StartGrabThread()
        {
            // Both events are reset so a stop left over from the last run does not end the new
            // thread at once, and a stale ready signal does not wake GrabFrame with an empty slot.
            _stopEvent.Reset();
            _frameReadyEvent.Reset();
            DropAnyPendingFrame();
            // A background thread does not keep the process alive. It runs at above-normal
            // priority so frame fetching keeps pace.
            _thread = new Thread(MyGrabThreadProc)
            {
                IsBackground = true,
                Name = "ASI Grab Thread",
                Priority = ThreadPriority.AboveNormal
            };
            _thread.Start();
        }

        private void StopGrabThread()
        {
            // Returns early if no grab thread was ever started.
            if (_thread == null)
            {
                return;
            }

            var val = 0.0;
            try
            {
                // The user's exposure is saved and the control is dropped to its minimum, and a
                // running still exposure is aborted. This lets the thread leave a long wait
                // quickly. The saved value is restored after the thread ends.
                if (_exposureControl != null)
                {
                    val = _exposureControl.Value;
                    _exposureControl.Value = _exposureControl.Minimum;
                }

                if (!_videoMode)
                {
                    _camera.StopExposure();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error when cleanup up ZWO camera");
            }

            // Signals stop and waits up to 2000 ms for the thread to exit, aborting it if it is
            // still alive after that.
            _stopEvent.Set();
            _thread.Join(2000);

            if (_thread.IsAlive)
            {
                _thread.Abort();
            }

            // Any frame the thread published but GrabFrame never took is released and counted as
            // dropped.
            lock (_frameLock)
            {
                DropAnyPendingFrame();
            }

            try
            {
                if (_videoMode)
                {
                    StopVideoCapture();
                }
                if (_exposureControl != null)
                {
                    _exposureControl.Value = val;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error when cleanup up ZWO camera");
            }
            _frameQueue?.Dispose();
            _frameQueue = null;
        }


        /// <summary>
        /// Releases an untaken frame and counts it both locally and in DroppedFrameLogger. The grab
        /// loop and StopGrabThread call it while holding _frameLock. StartGrabThread calls it
        /// before the new thread exists.
        /// </summary>
        private void DropAnyPendingFrame()
        {
            if (_frame != null)
            {
                _droppedFrames++;
                DroppedFrameLogger.Count(DroppedFrameType.ZWOCaptureThread);
                _frame.Release();
            }

            _frame = null;
        }

        private void MyGrabThreadProc()
        {
            UISyncLockout.LockoutThread();
            Logger.LogStart();
            while (true)
            {
                // The stop event is polled without waiting at the top of every iteration, so a
                // stop takes effect after at most one frame fetch.
                if (_stopEvent.WaitOne(0))
                {
                    break;
                }

                _currentExposure = _exposureControl.ExposureMs;
                // Re-evaluated every iteration, so changing the exposure switches between video
                // and still mode on the next frame.
                EnterCorrectMode();

                try
                {
                    // The SDK dropped count is sampled before and after the grab. If it increases,
                    // the filter queue is told this frame may be split, and it may return null or
                    // a different frame.
                    var dropCount = _camera.DroppedFrames;
                    var frame = ActualGrabFrame();
                    if (_discardSplitFrames != null && _discardSplitFrames.DiscardSplitFrames)
                    {
                        frame = _frameQueue.ProcessFrame(frame, _camera.DroppedFrames > dropCount);
                    }

                    // Checked again after the grab, so a frame fetched during shutdown is released
                    // rather than published.
                    if (_stopEvent.WaitOne(0))
                    {
                        frame?.Release();
                        break;
                    }
                    if (frame == null)
                    {
                        continue;
                    }
                    _exposureFeature.OnFrame();
                    // Publishing replaces any untaken frame, stamps the exposure used for this
                    // frame, and signals the consumer, all under the same lock GrabFrame uses.
                    lock (_frameLock)
                    {
                        DropAnyPendingFrame();
                        frame.Info.ExposureMs = _currentExposure;
                        _frame = frame;
                        _frameReadyEvent.Set();
                    }
                }
                catch (ASICameraException ex)
                {
                    // Closed-camera and invalid-id errors raise the disconnected event and end the
                    // thread. Any other SDK error is rethrown and escapes the thread.
                    if (ex.ErrorCode == ASICameraDll.ErrorCode.ErrorCameraClosed ||
                        ex.ErrorCode == ASICameraDll.ErrorCode.ErrorInvalidID)
                    {
                        Logger.Warn(string.Format("ZWO cam gave error code {0}, raising disconnected event",
                                                  ex.ErrorCode));
                        RaiseDisconnectedEvent(ex.ErrorCode.ToString());
                        break;
                    }
                    throw;
                }
            }
            Logger.LogEnd();
        }

        private void EnterCorrectMode()
        {
            // Video is used when the exposure is under 500 ms, when exposure is automatic, or when
            // NeedToBeCompatible is true. For example, 100 ms gives video, while 2000 ms with
            // manual exposure gives single exposures.
            var needVideo = _currentExposure < 500 || _exposureControl.Automatic || NeedToBeCompatible();
            if (needVideo)
            {
                if (!_videoMode)
                {
                    // Ensure we are not busy
                    while (_camera.ExposureStatus == ASICameraDll.ExposureStatus.ExpWorking)
                    {
                        _camera.StopExposure();
                        Thread.Sleep(1);
                    }

                    StartVideoCapture();
                }
            }
            else if (_videoMode)
            {
                StopVideoCapture();
            }
            _videoMode = needVideo;
            // The filter queue is told the mode on every call, so split-frame handling matches how
            // the frame was captured.
            _frameQueue.VideoMode = needVideo;
        }

        /// <summary>
        /// Can't use >8 bit color spaces and be 100% compatible
        /// with other VideoCapabilities on ASI120MM / 120MC cameras
        /// </summary>
        private bool NeedToBeCompatible()
        {
            // This is true only when the name contains "120M", the camera or host is not USB3, and
            // the selected colour space is deeper than 8 bits. For example, a 16-bit format over
            // USB2 forces video mode.
            if (Name.Contains("120M"))
            {
                if (!_camera.IsUSB3Camera || !_camera.IsUSB3Host)
                {
                    return _colourSpaceInfo.BitDepth > 8;
                }
            }
            return false;
        }

        private void StartVideoCapture()
        {
            lock (_videoRestartLock)
            {
                _camera.StartVideoCapture();
            }
        }

        protected BufferFrame ActualGrabFrame()
        {
            // In still mode each frame needs a fresh exposure. If starting one fails because video
            // was unexpectedly active, null is returned and the loop tries again.
            if (!_videoMode && !StartExposure())
            {
                return null;
            }
            SetFrameStartTime();

            BufferFrame frame =
                new BufferFrame(
                    _size.Width,
                    _size.Height,
                    _colourSpaceInfo);

            // Raw frames carry the flip flags and Bayer id, so later processing knows which
            // pattern the flipped image has.
            if (_colourSpaceInfo.ColourSpaceId.IsRaw())
            {
                frame.Info.SetFlip(_horizFlip, _vertFlip);
                frame.Info.SetBayerColourSpaceId(_colourSpaceInfo.ColourSpaceId);
            }
            var exp = _currentExposure;
            // An exposure outside 0 to 3,600,000 ms is only logged. The value is still used to
            // compute the timeout.
            if (exp < 0 || exp > 3600000)
            {
                Logger.Warn(string.Format("Invalid exposure in ASO camera of {0}ms", exp));
                Logger.Warn(string.Format("Current exposure is apparently {0}, Auto: {1}",
                    _exposureControl.Value, _exposureControl.Automatic));
            }
            // The fetch timeout in ms grows with exposure. Worked values: 100 ms gives 100*2+1000
            // = 1200, 1000 ms gives 1100+5000 = 6100, and 20000 ms gives 21000+15000 = 36000. The
            // first formula truncates exp to int before doubling.
            var n = (int)exp * 2 + 1000;
            if (exp > 500) n = (int)(exp * 1.1) + 5000;
            if (exp > 11000) n = (int)(exp * 1.05) + 15000;

            try
            {
                bool success = GetFrameData(n, frame);
                // A failed fetch is counted as a timeout drop. The frame start time is reset and
                // the buffer is released, and null tells the grab loop to try again.
                if (!success)
                {
                    DroppedFrameLogger.Count(DroppedFrameType.ZWOTimeout);
                    _droppedFrames++;
                    SetFrameStartTime();
                    frame.Release();
                    return null;
                }
                return frame;
            }
            catch (ASICameraException ex)
            {
                // A disconnect also raises the disconnected event here. The frame is released and
                // null is returned, so the caller publishes nothing.
                if (ex.ErrorCode == ASICameraDll.ErrorCode.ErrorCameraClosed ||
                    ex.ErrorCode == ASICameraDll.ErrorCode.ErrorInvalidID)
                {
                    Logger.Warn(string.Format("ZWO cam gave error code {0}, raising disconnected event",
                                              ex.ErrorCode));
                    RaiseDisconnectedEvent(ex.ErrorCode.ToString());
                    frame?.Release();
                    return null;
                }
                throw;
            }
        }

        /// <summary>
        /// These attributes let the catch block below observe corrupted-state exceptions, such as
        /// AccessViolationException from the native SDK, long enough to log buffer details before
        /// rethrowing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private bool GetFrameData(int timeout, BufferFrame frame)
        {
            bool success;
            if (_videoMode)
            {
                using (var lease = frame.GetBufferLease())
                {
                    try
                    {
                        // For timeouts over 1000 ms, video data is polled in 10 ms slices until
                        // the deadline, so the stop event can end the wait early. Shorter timeouts
                        // make a single blocking call.
                        if (timeout > 1000)
                        {
                            // Video needs more time for some reason - but this makes things much slower!
                            var t = DateTime.UtcNow + TimeSpan.FromMilliseconds(timeout);
                            do
                            {
                                success = _camera.GetVideoData(lease.Buffer, (int)frame.BufferSize, 10);
                                if (success)
                                {
                                    frame.Info.EndTimeStamp = HighResolutionDateTime.UtcNow;
                                    break;
                                }

                                if (_stopEvent.WaitOne(0))
                                {
                                    break;
                                }
                            } while (DateTime.UtcNow < t);
                        }
                        else
                        {
                            success = _camera.GetVideoData(lease.Buffer, (int)frame.BufferSize, timeout);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is tagged with category and device data. On disconnect
                        // codes the camera is closed, the buffer, frame, colour space and
                        // resolution are logged, and then the exception is rethrown.
                        ex.Data["Category"] = "Camera";
                        ex.Data["SubCategory"] = this.DeviceTagData.DeviceEnumerator.ProviderDescription;
                        ex.Data["Device"] = this.DeviceTagData.DeviceName;
                        if (ex is ASICameraException)
                        {
                           var err = (ex as ASICameraException).ErrorCode;
                           if (err == ASICameraDll.ErrorCode.ErrorInvalidID || err == ASICameraDll.ErrorCode.ErrorCameraClosed)
                           {
                                    Logger.Warn(string.Format(
                                                        "{0} from ZWO ASI Grab Thread - camera probably removed/lost connection",
                                                        err));
                                    _camera.CloseCamera();
                           }
                        }
                        Logger.Error(ex, "Exception from ASIGetVideoData");
                        if (ex is AccessViolationException)
                        {
                            (ex as AccessViolationException).LogInfo();
                        }
                        Logger.Info(string.Format("Frame buffer is 0x{0}, size is {1}", 
                                                lease.Buffer.ToHex(), frame.BufferSize));
                        Logger.Info(string.Format("Frame is {0}", 
                                                frame.Info));
                        Logger.Info(string.Format("ColourSpace is {0}", 
                                                _colourSpaceInfo));
                        Logger.Info(string.Format("Resolution : {0}, Binning: {1}",
                                                _size, _bin.Bin));
                        throw;
                    }

                }
            }            
            else
            {
                // In still mode, the exposure status is polled every 100 ms until it leaves
                // ExpWorking or the timeout passes. For example, a 2000 ms exposure has a 7200 ms
                // timeout, which allows about 72 polls.
                SpinWait.SpinUntil(() =>
                {
                    Thread.Sleep(100);
                    return _camera.ExposureStatus != ASICameraDll.ExposureStatus.ExpWorking;
                }, TimeSpan.FromMilliseconds(timeout));

                var status = _camera.ExposureStatus;
                // Data is read only when the exposure reports success. Any other status is logged
                // with the exposure and timeout, and the fetch fails.
                if (status == ASICameraDll.ExposureStatus.ExpSuccess)
                {
                    using (var lease = frame.GetBufferLease())
                    {
                        success = _camera.GetExposureData(lease.Buffer,
                                                                (int)frame.BufferSize);
                    }
                    frame.Info.EndTimeStamp = HighResolutionDateTime.UtcNow;
                }
                else
                {
                    Logger.Warn(string.Format("Fetching still frame from ZWO camera failed with {0}, exposure is {1}, timeout is {2}", status, _currentExposure, timeout));
                    success = false;
                }
                // On failure the exposure is stopped, so the next StartExposure does not find the
                // camera still busy.
                if (!success)
                {
                    _camera.StopExposure();
                }
            }
            return success;
        }


        /// <summary>
        /// Returns false, after stopping video, only when the SDK reports video mode still active.
        /// The grab loop then simply retries. Every other SDK error propagates.
        /// </summary>
        private bool StartExposure()
        {
            try
            {
                _camera.StartExposure(false);
                return true;
            }
            catch (ASICameraException ex)
            {
                if (ex.ErrorCode == ASICameraDll.ErrorCode.ErrorVideoModeActive)
                {
                    Logger.Error(ex,
                        "Unexpectedly in VideoMode when starting exposure, trying again");
                    StopVideoCapture();
                    return false;
                }
                throw;
            }
        }

        private void SetFrameInfo(BufferFrame frame)
        {
            // Frames that are null or have no info are passed through untouched.
            if (frame?.Info == null)
            {
                return;
            }

            frame.Info.XBinning = frame.Info.YBinning = _bin.Bin;
            frame.Info.PixelSize = new SizeF(_pixSize, _pixSize);
            frame.Info.CameraName = _camName;
            // _sensorTemp exists whenever the temperature control was available when controls were
            // built. It returns a reading at most five seconds old.
            if (_tempControl.Available)
            {
                frame.Info.SensorTemp = _sensorTemp.GetValue();
            }
        }

        private ASICameraDll.ImageType GetImageType()
        {
            // Only the first space-separated word of the colour control text is matched. For
            // example, "RAW16 …" maps to IMG_RAW16. MONO16 also maps to IMG_RAW16, and MONO8 maps
            // to IMG_Y8.
            var format = _colourControl.Value.Split(' ').First();
            switch (format)
            {
                case "MONO8":
                    return ASICameraDll.ImageType.IMG_Y8;
                case "MONO16":
                    return ASICameraDll.ImageType.IMG_RAW16;
                case "RAW8":
                    return ASICameraDll.ImageType.IMG_RAW8;
                case "RAW16":
                    return ASICameraDll.ImageType.IMG_RAW16;
                case "RGB24":
                    return ASICameraDll.ImageType.IMG_RGB24;
                default:
                    throw new NotImplementedException("Unsupported colour space : " + format);
            }
        }

        #region BadFrameCount override
        public override int BadFrameCount
        {
            get
            {
                // During disposal the camera is not queried and 0 is returned.
                if (_disposing)
                {
                    return 0;
                }
                try
                {
                    // The SDK's dropped count plus frames dropped locally. If the camera is closed
                    // or its id is invalid, only the local count is returned.
                    return _camera.DroppedFrames +
                           _droppedFrames;
                }
                catch (ASICameraException ex)
                {
                    if (ex.ErrorCode == ASICameraDll.ErrorCode.ErrorCameraClosed ||
                        ex.ErrorCode == ASICameraDll.ErrorCode.ErrorInvalidID)
                    {
                        return _droppedFrames;
                    }
                    throw;
                }
            }
        }
        #endregion

        #region InfoText override
        public override string InfoText
        {
            get
            {
                // Reports the host connection type from the SDK's IsUSB3Host flag.
                return !_camera.IsUSB3Host ? "via USB2" : "via USB3";
            }
        }
        #endregion

        #region AdditionalStatus override
        public override AdditionalStatus AdditionalStatus
        {
            get
            {
                if (_disposing)
                {
                    return null;
                }
                try
                {
                    // Status is produced only for cameras with an available cooler power control.
                    // Temperature and power are refreshed first, and power is reported as 0 when
                    // the cooler switch is off.
                    if (_coolerControl != null && _coolerControl.Available)
                    {
                        Refresh(_tempControl);
                        Refresh(_coolerControl);

                        return new AdditionalStatus
                        {
                            ThermalStatus =
                                new ThermalStatus
                                {
                                    Temperature = _tempControl.Value,
                                    CoolerPower = _coolerOnOffFeature.BoolValue ? _coolerControl.Value : 0,
                                    TargetTemperature = _targetTempControl.Value
                                }
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and yields null rather than propagating to the status
                    // caller.
                    Logger.Warn(ex, "Error from ZWO thermal stats", null, false);
                }
                return null;
            }
        }
        #endregion

        protected override void BeforeGrabFrameStarts()
        {
            //no-op
        }

        public ColourSpaceId GetResolvedColourSpace()
        {
            // The selected colour space is passed through AdjustForFlip with the current flip
            // flags.
            return _colourSpacePropertyControl.ColourSpaceId.AdjustForFlip(_horizFlip, _vertFlip);
        }

        #region Nested class : DiscardSplitFramesFeature
        /// <summary>
        /// A two-value "On"/"Off" enum that starts at "Off". DiscardSplitFrames is true only while
        /// Value equals the first entry that GetAvailableValues returns.
        /// </summary>
        private class DiscardSplitFramesFeature : EnumFeature
        {
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            public DiscardSplitFramesFeature()
                : base(ControlNames.DiscardSpitFrames, new[] { "On", "Off" })
            {
                this.Value = "Off";
            }

            public bool DiscardSplitFrames
            {
                get
                {
                    return Value == GetAvailableValues().First();
                }
            }
        }
        #endregion


    }
}
