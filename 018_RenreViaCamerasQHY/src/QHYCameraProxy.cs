/*
 * Drives a QHY camera through the QHYSDK wrapper: it builds the property controls, configures the
 * sensor when grabbing starts, and pulls frames either from live streaming or from single still
 * exposures. GetControlsImpl must run first, because it fills the fields (_res, _bin,
 * _colourPropertyControl, _pan, _tilt, _rmc, _stillModeFeature, the cooler controls) that
 * SetupGrabThread, GrabFrame and AdditionalStatus read. SetupGrabThread applies read mode,
 * binning, region, bit depth and debayering, then StartCamera chooses live or still mode. Each
 * GrabFrame call then spins on the SDK until a frame arrives or _stopGrabEvent is set. _lock keeps
 * frame readout, the background thermal refresh and buffer release in teardown from overlapping.
 * When binning is above 1, readout goes into a full-sensor scratch buffer that PopulateFrameInfo
 * copies into the returned frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using Camera = RenreVia.Cameras.QHY.QHYSDK.Camera;

namespace RenreVia.Cameras.QHY
{
    public partial class QHYCameraProxy : CameraProxyBase
    {
        /// <summary>
        /// A feature with a fixed list of string choices, used here for colour space names. Value
        /// starts at the first entry, or null when the list is empty.
        /// </summary>
        public class EnumFeature : RenreVia.Base.Features.FeatureBase, IEnumFeature
        {
            /// <summary>
            /// The caller's list is kept by reference, so later changes to it show through
            /// GetAvailableValues.
            /// </summary>
            private readonly List<string> _availableValues;

            public EnumFeature(PropertyName name, List<string> values) : base(name)
            {
                _availableValues = values;
                Value = values.FirstOrDefault();
            }

            /// <summary>
            /// The setter does not check that the value is one of the available values.
            /// </summary>
            public string Value { get; set; }

            public IEnumerable<string> GetAvailableValues()
            {
                return _availableValues;
            }
        }

        private ResolutionPropertyControl _res;
        private ColourSpacePropertyControl _colourPropertyControl;
        private IntPropertyControl _pan;
        private IntPropertyControl _tilt;
        private readonly string _name;
        private DoubleReadOnlyPropertyControl _temperatureControl;
        /// <summary>
        /// Guards SDK readout into the frame buffers, the thermal refresh task, and the limiter
        /// drain and buffer release in TearDownGrabThrad, so none of them run at the same time.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Set by BeginStopPreview and polled with WaitOne(0) by both grab loops. It is reset in
        /// TearDownGrabThrad and again in SetupGrabThread, so every session starts unsignalled.
        /// </summary>
        private readonly ManualResetEvent _stopGrabEvent = new ManualResetEvent(false);
        private Camera _camera;
        private bool _is16bit;
        private bool _is8bit;
        private bool _isColor;
        private BinPropertyControl _bin;
        /// <summary>
        /// Runs the pan/tilt region changes. It is drained under _lock at teardown and reset at
        /// setup.
        /// </summary>
        private readonly RateLimitedAction _limiter;
        /// <summary>
        /// Full-sensor scratch buffer that the SDK reads into when binning is above 1. It is null
        /// otherwise, and then frames are read straight into their own buffer.
        /// </summary>
        private BufferFrame _frameBuffer;
        private IntPropertyControl _coolerControl;
        private IntPropertyControl _powerControl;
        private OnOffFeature _gpsFeature;
        private StillModeFeature _stillModeFeature;
        private GPSInfoForm _form;
        /// <summary>
        /// Captured once in SetupGrabThread and stamped on every frame, together with _binning.
        /// </summary>
        private SizeF _pixelSize;
        private int _binning;
        /// <summary>
        /// Set when the SetBitDepth(8) probe in GetColorSpaces throws. After that, SetBitDepth
        /// never calls the SDK.
        /// </summary>
        private bool _dontSetBitDepth;
        /// <summary>
        /// Chosen by StartCamera. It selects GrabStillFrame over GrabFrameLive, and it decides how
        /// pan/tilt, exposure changes and teardown interrupt acquisition.
        /// </summary>
        private bool _stillMode;
        /// <summary>
        /// Raised by pan/tilt changes, exposure changes and teardown to abort a still exposure in
        /// progress. GrabStillFrame clears it when it starts each exposure.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Once live mode has started successfully, any later live failure is rethrown instead of
        /// falling back to still mode.
        /// </summary>
        private bool _workedInLiveMode = false;
        /// <summary>
        /// Counts AdditionalStatus calls so that only the first few are logged.
        /// </summary>
        private int _statCount;
        /// <summary>
        /// Stops a new thermal refresh task from starting while one is running or in its one-second
        /// pause.
        /// </summary>
        private bool _thermalRefreshPending;
        /// <summary>
        /// Exposure remembered when a still-mode session is torn down, and restored when still mode
        /// is entered again.
        /// </summary>
        private double? _savedExposure;
        private CoolerTemperatureFeature _coolerTemperatureFeature;
        /// <summary>
        /// Last latitude and longitude from a locked GPS status. They are written into the headers
        /// of later frames that have no lock.
        /// </summary>
        private double? _gpsLong;
        private double? _gpsLat;
        private int _trueBitDepth;
        /// <summary>
        /// Status parsed from the most recent frame, or null when GPS is off. AdditionalStatus
        /// reports it as Info.
        /// </summary>
        private GPSStatus _gpsStatus;
        /// <summary>
        /// Null when ReadModeControl construction threw. SetupGrabThread then skips read-mode
        /// handling.
        /// </summary>
        private ReadModeControl _rmc;

        /// <summary>
        /// Create a camera proxy for a QHY camera
        /// </summary>
        /// <param name="dtd">The data that identifies the camera device</param>
        /// <param name="previewTargetWindow"><see cref="PreviewForm"/> that the camera will be controlled from</param>
        public QHYCameraProxy(DeviceTagData dtd, IPreviewHost previewTargetWindow) : base(dtd)
        {
            _limiter = new RateLimitedAction(TimeSpan.Zero);
            // The device tag must hold the string the SDK opens the camera by; any other type
            // makes this cast throw.
            var id = (string) dtd.DeviceTag;
            _camera = QHYSDK.OpenCamera(id);
            _name = dtd.DeviceName;
            // The GPS data window is owned by the preview host's window and is shown only when the
            // GPS control's "Show Data" button runs the callback.
            _form = new GPSInfoForm(previewTargetWindow.Window);
            // Reading Handle forces the form's window handle to be created now, even though the
            // form is not shown yet.
            var unused = _form.Handle;
        }

        public override IntPtr CameraHandle => _camera.Handle;

        protected override void BeginStopPreview()
        {
            // Only signals the stop. Each grab loop sees it on its next poll and returns false;
            // the camera itself is stopped in TearDownGrabThrad.
            _stopGrabEvent.Set();
        }

        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            Logger.LogStart();
            // The collection initializer runs the builders in order, so GetVideoControls creates
            // _colourPropertyControl, _bin and _res before the other categories are built.
            var propertyCategories = new ControlMap
            {
                {CategoryNames.CaptureFormatAndArea, GetVideoControls(previewControl)},
                {CategoryNames.CameraControls, GetCameraControls(previewControl)},
                {CategoryNames.GPSControls, GetGPSControls(previewControl)},
                {CategoryNames.ImageControls, GetImageControls(previewControl)},
                {CategoryNames.ThermalControls, GetCoolerControls(previewControl)},
                {CategoryNames.ScopeControls, GetScopeControls(previewControl)}
            };
            // The MiscControls category exists only when the SDK reports an ST4 port.
            if (_camera.IsControlAvailable(CONTROL_ID.CONTROL_ST4PORT))
            {
                propertyCategories.Add(CategoryNames.MiscControls,  new List<IBasePropertyControl>
                {
                    new QHYST4Control(_camera),
                });
            }
            Logger.LogEnd();
            return propertyCategories;
        }

        /// <summary>
        /// Returns null when there is no usable cooler. Otherwise it queues a background refresh
        /// and returns at once with the values already cached, so the reported readings lag one
        /// refresh behind.
        /// </summary>
        public override AdditionalStatus AdditionalStatus
        {
            get
            {
                try
                {
                    // Only the first calls are logged, so a status polled repeatedly does not
                    // flood the log. The counter is advanced in the finally block, which also runs
                    // when the getter returns null.
                    if (_statCount < 10)
                    {
                        Logger.LogStart();
                    }

                    // _coolerControl is still null before GetControlsImpl has run, and it is
                    // unavailable on cameras without a cooler.
                    if(_coolerControl is null || !_coolerControl.Available)
                        return null;
                    if(!_thermalRefreshPending)
                    {
                        _thermalRefreshPending = true;
                        // The refresh runs under _lock so its SDK reads do not overlap frame
                        // readout. The one-second sleep before clearing the flag limits refreshes
                        // to roughly one per second plus the refresh time.
                        Task.Run(() =>
                        {
                            lock (_lock)
                            {
                                Refresh(_temperatureControl);
                                Refresh(_powerControl);

                                // While power is automatic, the target temperature is sent to the
                                // camera again on every refresh.
                                if (_powerControl.Automatic)
                                {
                                    _coolerTemperatureFeature.Resend();
                                }
                            }

                            Thread.Sleep(1000);
                            _thermalRefreshPending = false;
                        });
                    }
                    return new AdditionalStatus
                    {
                        ThermalStatus = new ThermalStatus
                        {
                            Temperature = _temperatureControl.Value,
                            CoolerPower = (int?) (_powerControl.Value / 2.55),
                            TargetTemperature = _coolerControl.Value
                        },
                        Info = _gpsStatus?.DescribeStatus()
                    };
                }
                finally
                {
                    if (++_statCount < 10)
                    {
                        Logger.LogEnd();
                    }
                }
            }
        }

        /// <summary>
        /// White balance, contrast, brightness and gamma, each bound to one SDK control ID.
        /// Brightness gets no common property ID.
        /// </summary>
        private List<IBasePropertyControl> GetImageControls(IPreviewControl previewControl)
        {
            var ret = new List<IBasePropertyControl>
            {
                new IntPropertyControl(new ColorBalanceIntFeature(ControlNames.WBBlue, _camera,
                    CONTROL_ID.CONTROL_WBB), null, previewControl)
                {
                    Id = CommonPropertyIDs.WhiteBalanceBlue
                },
                new IntPropertyControl(new ColorBalanceIntFeature(ControlNames.WBGreen, _camera,
                    CONTROL_ID.CONTROL_WBG), null, previewControl)
                {
                    Id = CommonPropertyIDs.WhiteBalanceGreen
                },
                new IntPropertyControl(new ColorBalanceIntFeature(ControlNames.WBRed, _camera, CONTROL_ID.CONTROL_WBR), null, previewControl)
                {
                    Id = CommonPropertyIDs.WhiteBalanceRed
                },
                new DoublePropertyControl(new DoubleFeature(ControlNames.Contrast, _camera, CONTROL_ID.CONTROL_CONTRAST), null, previewControl)
                {
                    Id = CommonPropertyIDs.Contrast
                },
                new DoublePropertyControl(new DoubleFeature(ControlNames.Brightness, _camera, CONTROL_ID.CONTROL_BRIGHTNESS), null, previewControl),
                new DoublePropertyControl(new DoubleFeature(ControlNames.Gamma, _camera, CONTROL_ID.CONTROL_GAMMA), null, previewControl)
                {
                    Id = CommonPropertyIDs.Gamma
                }
            };

            return ret;
        }

        /// <summary>
        /// Also stores the temperature, target and power controls in fields that AdditionalStatus
        /// and the auto-change handler use.
        /// </summary>
        private List<IBasePropertyControl> GetCoolerControls(IPreviewControl previewControl)
        {
            var ret = new List<IBasePropertyControl>();
            _temperatureControl = new DoubleReadOnlyPropertyControl(
                new DoubleFeature(ControlNames.Temperature, _camera, CONTROL_ID.CONTROL_CURTEMP), previewControl)
            {
                Id = CommonPropertyIDs.Temperature
            };
            ret.Add(_temperatureControl);

            _coolerTemperatureFeature = new CoolerTemperatureFeature(_camera);
            _coolerControl =
                new IntPropertyControl(_coolerTemperatureFeature, null, previewControl);
            ret.Add(_coolerControl);

            var powerFeature = new CoolerPowerFeature(_camera);
            powerFeature.AutoChanged += CoolerPowerFeatureOnAutoChanged;
            _powerControl = new IntPropertyControl(powerFeature, powerFeature, previewControl);
            // When both are available, power is left automatic with the target written as 1 and
            // then 0, so the target ends at 0. The handler below uses the same pattern.
            if (_powerControl.Available && _coolerControl.Available)
            {
                _powerControl.Automatic = false;
                _powerControl.Value = 0;
                _powerControl.Automatic = true;
                _coolerControl.Value = 1;
                _coolerControl.Value = 0;
            }

            ret.Add(_powerControl);

            // The target temperature can only be edited while cooler power is automatic; manual
            // power disables it.
            _coolerControl.SetEnabled(_powerControl.Automatic);
            return ret;
        }

        /// <summary>
        /// Keeps the target control enabled only in automatic power mode. On switching to
        /// automatic, it writes the current target straight to CONTROL_COOLER. A target of 0 is
        /// preceded by a write of 1, so the camera receives two writes that end at 0.
        /// </summary>
        private void CoolerPowerFeatureOnAutoChanged(object sender, EventArgs eventArgs)
        {
            _coolerControl.SetEnabled(_powerControl.Automatic);
            if (_powerControl.Automatic)
            {
                var val = _coolerControl.Value;
                if (val == 0)
                    _camera.SetControl(CONTROL_ID.CONTROL_COOLER, 1);
                _camera.SetControl(CONTROL_ID.CONTROL_COOLER, val);
            }
        }

        /// <summary>
        /// The order matters: the binning feature takes the colour space control, the resolution
        /// control takes binning, and pan and tilt take both.
        /// </summary>
        private List<IBasePropertyControl> GetVideoControls(IPreviewControl previewControl)
        {
            var ret = new List<IBasePropertyControl>();

            // Besides listing the formats, this probes the camera and sets _is8bit, _is16bit,
            // _isColor and _dontSetBitDepth.
            List<ColourSpace> csi = GetColorSpaces();
            _colourPropertyControl = new ColourSpacePropertyControl(
                new EnumFeature(ControlNames.ColourSpace, csi.Select(x => x.Name).ToList()), csi, previewControl)
                {Id = CommonPropertyIDs.ColourSpace};

            _bin = new BinPropertyControl(new BinningFeature(_camera, _colourPropertyControl), previewControl);
            _res = new ResolutionPropertyControl(previewControl, _camera, _bin);

            var outFormatChooser = new OutputFormatChooser("avi");
            ret.Add(outFormatChooser);

            ret.Add(_bin);
            ret.Add(_res);
            ret.Add(_colourPropertyControl);

            _pan = new IntPropertyControl(new PanFeature(_res, _bin), null, previewControl)
                {Id = CommonPropertyIDs.Pan};
            _tilt = new IntPropertyControl(new TiltFeature(_res, _bin), null, previewControl)
                {Id = CommonPropertyIDs.Tilt};
            // Moving pan or tilt repositions the region of interest while the camera runs, through
            // PanTiltOnChanged.
            _pan.Changed += PanTiltOnChanged;
            _tilt.Changed += PanTiltOnChanged;
            ret.Add(_pan);
            ret.Add(_tilt);

            _rmc = CreateReadModeControl(previewControl);
            // The control is shown only when there is more than one mode. A single-mode _rmc is
            // still kept and applied in SetupGrabThread.
            if (_rmc != null && _rmc.AvailableValues.Count() > 1)
            {
                Logger.Info("Adding read mode control to select between [" + string.Join(", ", _rmc.AvailableValues) + "].");
                ret.Add(_rmc);
            }
            
            return ret;
        }

        /// <summary>
        /// Attempt to construct the ReadModeControl -- this may not work for SDK versions &lt; 21
        /// </summary>
        /// <param name="previewControl"></param>
        /// <returns></returns>
        private ReadModeControl CreateReadModeControl(IPreviewControl previewControl)
        {
             // Any construction failure is logged as a warning and yields null instead of stopping
             // the control list.
             try
            {
                return new ReadModeControl(_camera, previewControl);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Read mode SDK not supported");
                return null;
            }
        }

        /// <summary>
        /// Reapplies the region with pan and tilt as the x/y offsets. The size is read when the
        /// event fires, but pan and tilt are read when the action runs. The action interrupts
        /// acquisition the way the current mode requires, applies the region, restarts the same
        /// mode, and then sleeps one second before returning.
        /// </summary>
        private void PanTiltOnChanged(object sender, EventArgs eventArgs)
        {
            var size       = _res.GetSize();
            _limiter.Do(() =>
                        {
                            if (_stillMode)
                            {
                                // Raising _cancelled makes the waiting GrabStillFrame return
                                // false, so no frame is produced for the aborted exposure.
                                _cancelled = true;
                                _camera.CancelExposure();
                            }
                            else
                            {
                                _camera.StopLive();
                            }
                            
                            try
                            {
                                _camera.SetResolution(_pan.Value, _tilt.Value, size.Width, size.Height);    
                            }
                            catch (Exception e)
                            {
                                // A rejected region is only logged, and acquisition is restarted
                                // with whatever region the camera kept.
                                Logger.Error(e, "Updating QHY ROI");
                            }
                            
                            if (_stillMode)
                            {
                                _camera.BeginExposure();
                            }
                            else
                            {
                                _camera.BeginQHYCCDLive();    
                            }
                            
                            Thread.Sleep(1000);
                        }

            );
        }

        /// <summary>
        /// GPS controls exist only on cameras reporting CAM_GPS. Otherwise _gpsFeature stays null,
        /// and PopulateFrameInfo skips all GPS processing.
        /// </summary>
        private List<IBasePropertyControl> GetGPSControls(IPreviewControl previewControl)
        {
            var ret = new List<IBasePropertyControl>();
            if (_camera.IsControlAvailable(CONTROL_ID.CAM_GPS))
            {
                ret.Add(new GPSSlaveControl(_camera));

                // The boolean chooses between the end position (true) and the start position
                // (false) of the calibration delay.
                ret.Add(new IntPropertyControl(new CalibrationDelayFeature(_camera, 
                    new PropertyName("Calibration End Pos"), true), previewControl));
                ret.Add(new IntPropertyControl(new CalibrationDelayFeature(_camera, 
                    new PropertyName("Calibration Start Pos"), false), previewControl));
                ret.Add(new DiscreteValuePropertyControl(new CalibrationLightFeature(_camera), null, previewControl, false));

                _gpsFeature =
                    new OnOffFeature(_camera, CONTROL_ID.CAM_GPS, new PropertyName("GPS"), "Off", "On");
                // The GPS on/off control's "Show Data" button opens the GPS info form instead of a
                // properties dialog.
                ret.Add(new GPSOnOffControl(() =>
                {
                    _form.Show();
                }, _gpsFeature, null, previewControl, false));
            }

            return ret;
        }

        private List<IBasePropertyControl> GetScopeControls(IPreviewControl previewControl)
        {
            var ret = new List<IBasePropertyControl>();
            // A filter wheel control is added only when the port exists and a wheel is detected at
            // this moment. A wheel that is still initialising produces the warning notification
            // instead.
            if (_camera.IsControlAvailable(CONTROL_ID.CONTROL_CFWPORT))
            {
                    if (_camera.IsFilterWheelPluggedIn())
                    {
                        ret.Add(new FilterWheelPropertyControl(new FilterWheelFeature(_camera), previewControl));
                    }
                    else
                    {
                        SendNotification(new NotificationMessage("RenreVia cannot detect a filter wheel attached via " +
                                                                 "a QHY camera if it is still initializing when you open " +
                                                                 "the camera!", NotificationStatus.Warning, true, 30),
                            "Cameras.QHY.ShowFilterWheelMessage");
                    }
            }

            return ret;
        }

        private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
        {
            var ret = new List<IBasePropertyControl>();

            // Kept in a field so that SetupGrabThread can enable it only for bit depths above 8,
            // and so that ShouldTryLiveMode can read it.
            _stillModeFeature = new StillModeFeature(new PropertyName("Force Still Mode"), false);
            ret.Add(new DiscreteValuePropertyControl(_stillModeFeature, null, previewControl));

            ret.Add(new DiscreteValuePropertyControl(new OnOffFeature(_camera, CONTROL_ID.CONTROL_VCAM,
                ControlNames.Broadcast, "Off", "On"), null, previewControl, false));
            ret.Add(new DiscreteValuePropertyControl(new OnOffFeature(_camera, CONTROL_ID.CAM_LIGHT_PERFORMANCE_MODE,
                ControlNames.OptimizeLightLevel, "Low Light Levels", "Bright Light Levels"), null, previewControl, false));
            ret.Add(new DiscreteValuePropertyControl(new OnOffFeature(_camera, CONTROL_ID.CONTROL_DDR,
                ControlNames.DDR, "Off", "On"), null, previewControl, false));
            ret.Add(new IntPropertyControl(new IntFeature(ControlNames.USBTraffic, _camera, CONTROL_ID.CONTROL_USBTRAFFIC),
                null, previewControl));
            // Speed is written as 0 when the control is created.
            ret.Add(new IntPropertyControl(new IntFeature(ControlNames.Speed, _camera, CONTROL_ID.CONTROL_SPEED), null, previewControl)
            {
                Value = 0
            });
            // The lambda is evaluated whenever the offset feature calls it, so it reflects the
            // colour space selected at that time rather than at construction.
            ret.Add(new IntPropertyControl(new OffsetFeature(() => _colourPropertyControl.BitDepth > 8,
                ControlNames.Offset, _camera, CONTROL_ID.CONTROL_OFFSET), null, previewControl)
            {
                Id = CommonPropertyIDs.BlackLevel
            });

            ret.Add(new IntPropertyControl(new IntFeature(ControlNames.RowNoiseRed, _camera, CONTROL_ID.CONTROL_ROWNOISERE),
                null, previewControl));

            // This is a um... play this message until we come up with something nicer :-)
            if (new Random().Next(2) == 0)
                SendNotification(new NotificationMessage(
                    $"Adjust the {ControlNames.USBTraffic.DisplayName} control to achieve optimum frame rates.",
                    NotificationStatus.Warning, true, 30), "Cameras.QHY.ShowUSBSpeedMessage");

            // The same object serves as both the main feature and the auto switch of its control.
            var ampV = new AmpVFeature(_camera);

            ret.Add(new DiscreteValuePropertyControl(ampV, ampV, previewControl, false)
                {Id = CommonPropertyIDs.Other});

            ret.Add(new IntPropertyControl(new GainFeature(ControlNames.Gain, _camera, CONTROL_ID.CONTROL_GAIN),
                null, previewControl) {Id = CommonPropertyIDs.Gain});

            // Exposure is a logarithmic control wrapped so that its raw values are treated as
            // milliseconds.
            var exposureControl = new ExposureDoublePropertyControl(new DoublePropertyControl(new DoubleFeature(
                ControlNames.Exposure, _camera, CONTROL_ID.CONTROL_EXPOSURE), null, previewControl) {Logarithmic = true, Id = CommonPropertyIDs.Exposure}, 
                RawExposureValueType.MilliSeconds, 0.001);
            ret.Add(exposureControl);
            // Hooked on the wrapper, so ExposureOnChanged receives the wrapper's old and new
            // values.
            exposureControl.Changed += ExposureOnChanged;
            
            return ret;
        }

        /// <summary>
        /// Interrupts acquisition only when the previous value was above 2000. Still mode cancels
        /// the exposure, so that grab returns no frame; live mode restarts streaming. The frame
        /// start time is then reset. For example, 5000 to 100 interrupts, but 100 to 5000 does not.
        /// </summary>
        private void ExposureOnChanged(object sender, CameraPropertyChangedEventArgs eventArgs)
        {
            var oldVal = (double) eventArgs.OldValue;
            var newVal = (double) eventArgs.NewValue;
            if (oldVal > 2000)
            {
                if (_stillMode)
                {
                    _cancelled = true;
                    _camera.CancelExposure();
                }
                else
                {
                    _camera.StopLive();
                    _camera.BeginQHYCCDLive();
                }

                SetFrameStartTime();
            }
        }

        private List<ColourSpace> GetColorSpaces()
        {
            // The SDK's claimed capabilities are only a starting point; the SetBitDepth(8) probe
            // below can override them.
            _is8bit = _camera.IsControlAvailable(CONTROL_ID.CAM_8BITS);
            _is16bit = _camera.IsControlAvailable(CONTROL_ID.CAM_16BITS);

            // There are some cameras like KL4040 that report that they can do 8 bit, but they actually can't
            try
            {
                // When the probe succeeds, the camera is left at 8 bits until SetupGrabThread sets
                // the chosen depth.
                _camera.SetBitDepth(8);
            }
            catch (Exception)
            {
                Logger.Info("QHY Camera gave error on SetBitDepth, assuming 16 bit only");
                _is8bit = false;
                _is16bit = true;
                _dontSetBitDepth = true;                
            }
            
            
            var bayerID = _camera.BayerID;
            // Any Bayer ID in the enum range from BAYER_GB to BAYER_RG counts as colour.
            _isColor = bayerID >= BAYER_ID.BAYER_GB && bayerID <= BAYER_ID.BAYER_RG;
            var ret = new List<ColourSpace>();

            // A camera reporting neither depth is treated as 8-bit only.
            if (!_is8bit && !_is16bit)
                _is8bit = true;

            int minBitDepth = _is8bit ? 8 : 16;
            int maxBitDepth = _is16bit ? 16 : 8;

            Logger.Info($"QHY Camera reports : MinBitDepth {minBitDepth}, MaxBitDepth {maxBitDepth}, IsColor {_isColor}");

            // A colour camera reporting both depths gets [RAW8, RAW16, RGB24]. A mono camera that
            // failed the probe gets [MONO16]. The first entry becomes the default selection.
            if (_isColor)
            {
                var colourSpaceId = GetBayerPattern();
                if (minBitDepth == 8)
                    ret.Add(new ColourSpace(colourSpaceId, "RAW8", 1, 1, false, 8));
                if (maxBitDepth == 16)
                    ret.Add(new ColourSpace(colourSpaceId, "RAW16", 2, 1, false, 16));
                
                // The RGB24 option exists only with 8-bit support; SetupGrabThread turns on
                // debayering for it.
                if (minBitDepth == 8)
                    ret.Add(new ColourSpace(ColourSpaceId.BGR, "RGB24", 1, 3, false, 8));
            }
            else
            {
                if (minBitDepth == 8)
                    ret.Add(new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8));
                if (maxBitDepth == 16)
                    ret.Add(new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16));
            }

            return ret;
        }

        /// <summary>
        /// Maps the SDK Bayer ID to the matching colour space. GetColorSpaces calls it only after
        /// its colour range check; any other value throws.
        /// </summary>
        private ColourSpaceId GetBayerPattern()
        {
            var bayerID = _camera.BayerID;
            switch (bayerID)
            {
                case BAYER_ID.BAYER_GB:
                    return ColourSpaceId.Bayer_GBRG;
                case BAYER_ID.BAYER_GR:
                    return ColourSpaceId.Bayer_GRBG;
                case BAYER_ID.BAYER_BG:
                    return ColourSpaceId.Bayer_BGGR;
                case BAYER_ID.BAYER_RG:
                    return ColourSpaceId.Bayer_RGGB;
                default:
                    throw new ArgumentOutOfRangeException(
                        $"Invalid BayerPattern value of {bayerID} received");
            }
        }

        /// <summary>
        /// Stops acquisition in the way the current mode requires, saving the still exposure first
        /// so StartCamera can restore it. The buffer is released under _lock so no readout or
        /// thermal refresh is using it at that moment. It is nulled so the next setup decides again
        /// whether a scratch buffer is needed.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            if (_stillMode)
            {
                _savedExposure = _exposureControl.ExposureMs;
                // Cancel still mode exposures
                _cancelled = true;
                _camera.CancelExposure();
            }
            else
            {
                _camera.StopLive();
            }
            
            // Clears any pending stop request so the next session's grab loops do not exit at
            // once.
            _stopGrabEvent.Reset();
            lock (_lock)
            {
                _limiter.Drain();
                _frameBuffer?.Release();
                _frameBuffer = null;
            }
        }

        /// <summary>
        /// Each call builds a new frame from the current resolution and colour settings. The frame
        /// is released and null is returned when the grab was stopped or cancelled. Any exception
        /// is logged and rethrown. The attribute pair lets an AccessViolationException from native
        /// code reach this catch block on .NET Framework.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            try
            {                
                var size = _res.GetSize();
                var width = (uint) size.Width;
                var height = (uint) size.Height;
                var bits = (uint) _colourPropertyControl.BitDepth;
                var planes = (uint) _colourPropertyControl.ColorPlanes;
                var frame = CreateFrame(size);
                if (_stillMode)
                {
                    if (!GrabStillFrame(frame, width, height, bits, planes, size))
                    {
                        frame.Release();
                        return null;
                    }
                }
                else
                {
                    if (!GrabFrameLive(frame, width, height, bits, planes, size))
                    {
                        frame.Release();
                        return null;
                    }
                }

                frame.Info.PixelSize = new SizeF(_pixelSize.Width, _pixelSize.Height);
                // The binning is the value captured in SetupGrabThread, not the current control
                // value.
                frame.Info.XBinning = frame.Info.YBinning = _binning;
                frame.Info.ExposureMs = _exposureControl.ExposureMs;
                frame.Info.CameraName = _name;
                frame.Info.SensorTemp = _temperatureControl.Value;
                return frame;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Grabbing Image - unexpected exception");
                if (e is AccessViolationException accessViolation)
                {
                    accessViolation.LogInfo();
                }
                throw;
            }
        }

        /// <summary>
        /// Starts one exposure, then spins, checking _cancelled and the stop event, until the
        /// estimated exposure time has passed. It then makes a single readout attempt under _lock.
        /// For example, with 500 ms it spins for about half a second before reading out.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private bool GrabStillFrame(BufferFrame frame, uint width, uint height, uint bits, uint planes, Size size)
        {
            var spinner   = new SpinWait();
            var cancelled = false;
            // Any cancellation raised before this exposure began is discarded here.
            _cancelled = false;
            _camera.BeginExposure();
            Logger.Verbose(VerboseType.General, () => "Still exposure started");
            var sw = Stopwatch.StartNew();
            var estEx = _exposureControl.ExposureMs;
            while (true)
            {
                if (_cancelled)
                {
                    return false;
                }
                
                if(sw.ElapsedMilliseconds > estEx)
                {
                    lock (_lock)
                    {
                        // With binning, the readout goes into the full-sensor scratch buffer;
                        // otherwise it goes straight into the frame.
                        using (var lease = _frameBuffer == null ? frame.GetBufferLease() : _frameBuffer.GetBufferLease())
                        {
                            var intPtr = lease.Buffer;
                            if (intPtr == IntPtr.Zero)
                            {
                                Logger.Info($"_frameBuffer is {_frameBuffer}, {_frameBuffer.GetBufferLease()}, {_frameBuffer?.BufferSize}");
                                Logger.Info($"frame is {frame}, {frame.GetBufferLease()}, {frame?.BufferSize}");
                                throw new InvalidOperationException("Trying to grab a frame without a memory buffer to store it in");
                            }

                            try
                            {
                                Logger.Verbose(VerboseType.General, () => $"Before StillReadout");
                                _camera.StillReadout(ref width, ref height, ref bits, ref planes, intPtr);
                                Logger.Verbose(VerboseType.General, () => $"After StillReadout");
                                PopulateFrameInfo(frame, intPtr);
                                break;
                            }
                            catch (Exception e)
                            {
                                // A readout failure that comes from cancelling the exposure is
                                // treated as an aborted grab, not as an error.
                                if (_cancelled)
                                {
                                    return false;
                                }
                                
                                Logger.Error(e, "Exception from StillReadout");
                                Logger.Info($"Frame buffer is 0x{intPtr.ToHex()}, size is {frame.BufferSize}");
                                Logger.Info($"Frame is {frame.Info}");
                                Logger.Info($"ColourSpace is {_colourSpaceInfo}");
                                Logger.Info($"ColourSpace is {_colourSpaceInfo}");
                                Logger.Info($"Resolution : {size}, Binning: {_bin.Bin}");
                                throw;
                            }
                        }
                    }
                }   

                if (_stopGrabEvent.WaitOne(0))
                {
                    cancelled = true;
                    break;
                }

                spinner.SpinOnce();
            }

            if (cancelled)
                return false;
            return true;
        }

        /// <summary>
        /// Stamps the end time and, when GPS is on, parses GPS data from the raw readout buffer. It
        /// then copies the frame's size in bytes from the scratch buffer when one is in use. Both
        /// callers hold _lock while calling it.
        /// </summary>
        private void PopulateFrameInfo(BufferFrame frame, IntPtr intPtr)
        {
            var utcNow = HighResolutionDateTime.UtcNow;
            frame.Info.EndTimeStamp = utcNow;
            // Cleared first, so the status reflects only this frame and is null when GPS is off.
            _gpsStatus = null;
            if (_gpsFeature != null && _gpsFeature.BoolValue)
            {
                _gpsStatus = new GPSStatus(intPtr, utcNow, _exposureControl.ExposureMs / 1000.0);
                _form.Update(_gpsStatus);
                _gpsStatus.LogToCSV();
                frame.Info.FitsHeaders.Add("GPSSTAT", _gpsStatus.Status.ToString());
                // The GPS start time is used only with a lock and when it falls within 86400
                // seconds (one day) of now.
                if (_gpsStatus.Status == GPSStatus.StatusFlag.Locked
                    && Math.Abs((_gpsStatus.StartShutterTime - utcNow).TotalSeconds) < 86400.0)
                {
                    frame.Info.GPSStartTimeStamp =
                        _gpsStatus.StartShutterTime +
                        new TimeSpan((long) (_gpsStatus.StartShutterMicroSeconds * 10));
                    frame.Info.FitsHeaders.Add("OBSLAT", _gpsStatus.Latitude);
                    frame.Info.FitsHeaders.Add("OBSLONG", _gpsStatus.Longitude);
                    _gpsLat = _gpsStatus.Latitude;
                    _gpsLong = _gpsStatus.Longitude;
                }
                else
                {
                    // Without a usable fix, the start time is DateTime.MinValue, and the last
                    // known position is reused if one was ever recorded.
                    frame.Info.GPSStartTimeStamp = DateTime.MinValue;
                    if (_gpsLat.HasValue && _gpsLong.HasValue)
                    {
                        frame.Info.FitsHeaders.Add("OBSLAT", _gpsLat.Value);
                        frame.Info.FitsHeaders.Add("OBSLONG", _gpsLong.Value);
                    }
                }
            }

            // A non-null _frameBuffer means the SDK wrote into the scratch buffer, so the result
            // still has to reach the frame itself.
            if (_frameBuffer != null)
            {
                using (var lease = frame.GetBufferLease())
                {
                    NativeMethods.RtlMoveMemoryUnchecked(lease.Buffer, intPtr, frame.BufferSize);
                }
            }
        }

        /// <summary>
        /// Takes the buffer lease once, then repeatedly asks the SDK for a live frame under _lock.
        /// The lock is released between attempts, so thermal refresh and teardown can take it. The
        /// loop ends on a frame (true) or on the stop event (false).
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private bool GrabFrameLive(BufferFrame frame, uint width, uint height, uint bits, uint planes,
            Size size)
        {
            var  spinner   = new SpinWait();
            var  cancelled = false;
            
            using (var lease = _frameBuffer == null ? frame.GetBufferLease() : _frameBuffer.GetBufferLease())
            {
                while (true)
                {
                    lock (_lock)
                    {
                        var intPtr = lease.Buffer;
                        if (intPtr == IntPtr.Zero)
                        {
                            Logger.Info($"_frameBuffer is {_frameBuffer}, {_frameBuffer.GetBufferLease()}, {_frameBuffer?.BufferSize}");
                            Logger.Info($"frame is {frame}, {frame.GetBufferLease()}, {frame?.BufferSize}");
                            throw new InvalidOperationException("Trying to grab a frame without a memory buffer to store it in");
                        }

                        try
                        {
                            // A false return means no frame is ready yet. The loop then checks the
                            // stop event and spins before trying again.
                            if (_camera.GetQHYCCDLiveFrame(ref width, ref height, ref bits, ref planes, intPtr))
                            {
                                PopulateFrameInfo(frame, intPtr);
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Exception from GetQHYCCDLiveFrame");
                            Logger.Info($"Frame buffer is 0x{intPtr.ToHex()}, size is {frame.BufferSize}");
                            Logger.Info($"Frame is {frame.Info}");
                            Logger.Info($"ColourSpace is {_colourSpaceInfo}");
                            Logger.Info($"ColourSpace is {_colourSpaceInfo}");
                            Logger.Info($"Resolution : {size}, Binning: {_bin.Bin}");
                            throw;
                        }
                    }
                
                    if (_stopGrabEvent.WaitOne(0))
                    {
                        cancelled = true;
                        break;
                    }

                    spinner.SpinOnce();
                }
            }

            if (cancelled)
                return false;
            return true;
        }

        private BufferFrame CreateFrame(Size size)
        {
            // The buffer size follows the current colour space info, so a change of colour space
            // or bit depth changes the allocation for later frames.
            return new BufferFrame(size.Width, size.Height, _colourSpaceInfo);
        }

        /// <summary>
        /// RenreVia guarantees this is only ever called on a single thread
        /// so we don't need to lock since all other methods share the same
        /// thread.
        /// </summary>
        protected override void SetupGrabThread()
        {
            // The controls' sensor size can shrink below to fit the selected read mode.
            var sensorSize = _res.GetSensorSize();
            Logger.Info($"{nameof(_res.GetSensorSize)} returned {sensorSize}");

            Size? readModeRes = null;
            if (_rmc != null)
            {
                // The read mode index is the selected value's position in the control's list, and
                // it is applied before the read-mode resolution is queried.
                var previousReadMode = _rmc.AvailableValues.IndexOf(_rmc.Value);
                _camera.SetQHYCCDReadMode(previousReadMode);
                readModeRes = _camera.GetQHYCCDReadModeResolution(previousReadMode);
                Logger.Info($"The read mode resolution for mode {previousReadMode} is {readModeRes.Value}");
                // Each dimension is clipped independently. For example, a 4096x2160 sensor with a
                // 3840x2200 read mode becomes 3840x2160.
                sensorSize = new Size(Math.Min(sensorSize.Width, readModeRes.Value.Width), Math.Min(sensorSize.Height, readModeRes.Value.Height));
                if (sensorSize != _res.GetSensorSize())
                    _res.ResetSize(sensorSize);
            }
            // Set this as required by QHY documentation. This is the initialisation
            // for a streaming camera
            _camera.SetStreamMode(true);
            _camera.Init();
            _camera.DumpControlAvailability();
            // Read after Init and stamped on every frame by GrabFrame.
            _pixelSize = _camera.GetPixelSize();
            Logger.Info($"Max Resolution for {Name} reported as {sensorSize.Width}x{sensorSize.Height}");

            var size = _res.GetSize();
            _binning = _bin.Bin;

            Logger.Info($"Resolution controls requests size of {size.Width}x{size.Height}, binning is {_binning}");
            Logger.Info(
                $"Colour info is : planes={_colourSpaceInfo.ColorPlanes}, bitDepth={_colourSpaceInfo.BitDepth}, bytesPerPixel={_colourSpaceInfo.BytesPerPixel}, colourSpaceId={_colourSpaceInfo.ColourSpaceId}");

            // Binned readout needs a full-sensor buffer, because the grab loops read into it and
            // PopulateFrameInfo copies only the frame's size into the frame.
            _frameBuffer = _binning > 1 ? CreateFrame(new Size(sensorSize.Width, sensorSize.Height)) : null;

            // RGB output cannot be combined with binning, so binning falls back to the first
            // available value and the requested size is read again.
            if (_binning > 1 && _colourControl.ColourSpaceId == ColourSpaceId.BGR)
            {
                Logger.Info("Resetting binning due to RGB mode");
                _bin.Value = _bin.AvailableValues.First();
                size = _res.GetSize();
                _binning = 1;
            }

            Logger.Info($"Setting binning to {_binning}");
            _camera.SetBin(_binning, _binning);

            Logger.Info($"Setting Resolution to {size.Width}x{size.Height}");
            _camera.SetResolution(_pan.Value, _tilt.Value, size.Width, size.Height);

            Logger.Info($"Setting BitDepth to {_colourPropertyControl.BitDepth}");
            SetBitDepth(_colourPropertyControl.BitDepth);
            // Forcing still mode is offered only above 8 bits; ShouldTryLiveMode always chooses
            // live at 8 bits or fewer.
            _stillModeFeature.SetAvailable(_colourPropertyControl.BitDepth > 8);
            if (_isColor)
            {
                // Not sure if this should be set in stream mode
                _camera.SetDebayer(_colourPropertyControl.ColourSpaceId == ColourSpaceId.BGR);
            }

            _stopGrabEvent.Reset();
            // TearDownGrabThrad drained the limiter; pan/tilt changes are taken again from here.
            _limiter.Reset();
            StartCamera();
            
            // Reads the camera's actual output bits after starting. For example, a 12-bit value in
            // 16-bit mode sets an effective depth of 12, while 8 or 16 leaves the colour space
            // unchanged.
            _trueBitDepth = (int) Math.Round(_camera.GetControl(CONTROL_ID.OutputDataActualBits));
            if (_trueBitDepth > 8 && _trueBitDepth < _colourPropertyControl.BitDepth)
            {
                _colourSpaceInfo.SetEffectiveBitDepth(_trueBitDepth);
            }
            
            Logger.Info($"Further Info : Resolution = {size.Width}x{size.Height}, Pan={_pan.Value}, Tilt={_tilt.Value}, BitDepth={_colourPropertyControl.BitDepth}, ColourPlanes={_colourPropertyControl.ColorPlanes}");

            // Allocates and disposes one frame only to log the buffer size the current settings
            // produce.
            using (var test = new DisposableFrame(CreateFrame(_res.GetSize())))
            {
                Logger.Info($"Testing frame size : got {test.BufferSize} bytes");
            }

        }

        private void StartCamera()
        {
            // The SDK documentation implies that the best way of tracking Still Mode is to query the DeviceType.
            // So we use that if it's available, or else we just default to try Live and then on any error retry in Still
            // However someone complained that the 183C would not do live 16 bit.  Since then I've noticed some even higher
            // end cameras would not allow capturing in 16 bit mode (183 with FW 0.4.13).
            // Having read the SDK PDF carefully I notice it says update to FW 0.4.x and upwards for "Live Mode Support"
            // However the support statement and SDK do not distinguish between Live and Still modes, since the operational
            // difference is minimal from our perspective.
            // This is from the 24.09.2018 PDF
            /*
             * Support of major device
             * 1. Live mode support
             * QHYCCD QHY5-II M , QHY8 ,QHY10 ,QHY12 ,QHY16 [ EL SERIES ] ,QHY21 ,QHY22 ,QHY23 (
             * after 0.3.3 firmware).
             * QHY9(ALL),QHY11(ALL),QHY14 ,QHY15(all).QHY165 ,
             * QHY168M(C) version.
             * 2. Still Mode support
             * QHYCCD PRO SERIES/ QHY4 family , QHY5 /QHY5L-II family , QHY6 /QHY6L family ,
             * QHY9 ,QHY165(except) , QHY168(C) , QHY174 family ,CPC Series
             */

            if (ShouldTryLiveMode())
            {
                // Start Streaming Mode Live
                // With 12 bit data, if you do not define the video bits to 2 bytes per pixel ,
                // the resolution will be half of the original.
                try
                {
                    // A successful BeginQHYCCDLive settles the mode as live and records that live
                    // mode has worked.
                    Logger.Info("About to 'BeginLive'");
                    _camera.BeginQHYCCDLive();
                    _stillMode = false;
                    _workedInLiveMode = true;
                    return;
                }
                catch (Exception e)
                {
                    // A failure is rethrown when live mode worked earlier in this session or when
                    // the depth is 8 bits or fewer. Only the first live failure above 8 bits falls
                    // through to still mode.
                    if (_workedInLiveMode || _colourPropertyControl.BitDepth <= 8)
                    {
                        Logger.Error(e, "Failed to enter live mode on a camera or mode that supports it");
                        throw;
                    }
                    
                    Logger.Info("BeginLive failed, switching to still mode");
                }
            }
            else
            {
                // Reached when the device type is outside the live range or still mode is forced.
                Logger.Info($"Device type {_camera.DeviceType} not expected to support live mode, starting still mode instead.");
            }
            
            // Start Still Mode Single Exposure
            // We deal with this in the grab thread
            _stillMode = true;
            // Restores the exposure saved at the last still-mode teardown. _savedExposure is never
            // cleared, so every later entry into still mode restores it again.
            if (_savedExposure.HasValue)
                _exposureControl.ExposureMs = _savedExposure.Value;
        }

        /// <summary>
        /// Always tries live at 8 bits or fewer. Above that, forced still mode wins; otherwise live
        /// is tried only for device types from CAMERA_PRO_SERIES up to, but not including,
        /// UNKNOWN_TYPE.
        /// </summary>
        private bool ShouldTryLiveMode()
        {
            if (_colourPropertyControl.BitDepth <= 8)
                return true;
            if (_stillModeFeature.BoolValue)
                return false;
            var deviceType = _camera.DeviceType;
            return deviceType >= DeviceTypes.CAMERA_PRO_SERIES && deviceType < DeviceTypes.UNKNOWN_TYPE;
        }

        private void SetBitDepth(int depth)
        {
            // Skipped when the bit-depth probe failed, leaving the camera at its own depth.
            if (_dontSetBitDepth)
                return;
            _camera.SetBitDepth(depth);
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooks the pan/tilt handlers before the camera is disposed, so a change cannot
            // reach a disposed camera.
            if (_pan != null) _pan.Changed -= PanTiltOnChanged;
            if (_tilt != null) _tilt.Changed -= PanTiltOnChanged;
            _camera?.Dispose();
            _camera = null;
            // The GPS form is closed through ReallyClose and dropped before the base class
            // disposes.
            _form?.ReallyClose();
            _form = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Nothing is polled here; cooler readings are refreshed from AdditionalStatus instead.
        /// </summary>
        protected override void RefreshAutoControls()
        {
        }

        /// <summary>
        /// A discrete on/off control whose properties button is labelled "Show Data" and runs a
        /// supplied callback. HasProperties always returns true, and ShowProperties ignores the
        /// parent window.
        /// </summary>
        private class GPSOnOffControl : DiscreteValuePropertyControl
        {
            private readonly Action _onProps;

            public GPSOnOffControl(Action onProps, IEnumFeature mainFeature, IBoolSwitch autoSwitch, IPreviewControl previewControl, bool stopPreviewWhenChanging) : 
                base(mainFeature, autoSwitch, previewControl, stopPreviewWhenChanging)
            {
                _onProps = onProps;
                PropertiesButtonText = "Show Data";
            }

            public override void ShowProperties(IWin32Window parentWindow)
            {
                _onProps();
            }

            public override bool HasProperties => true;
        }
    }
}
