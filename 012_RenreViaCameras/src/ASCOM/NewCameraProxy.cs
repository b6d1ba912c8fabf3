/*
 * Wraps an ASCOM camera driver as a capture source. The constructor connects to the driver, and
 * GetControlsImpl builds the binning, resolution, colour space, pan/tilt, gain, exposure and
 * thermal controls from whatever the driver answers. The base class then drives the preview
 * through SetupGrabThread, repeated GrabFrame calls and BeginStopPreview. Each GrabFrame starts
 * one exposure of _duration seconds, polls ImageReady, and turns ImageArray into a BufferFrame:
 * values are shifted up to fill the output depth, transposed when the first dimension is the image
 * width, and copied into the frame buffer. GetColourSpace sets the bytes per pixel and bit shift
 * that this conversion applies, so those fields keep their defaults until it has run. The
 * _runPreview flag and _stopLock are shared by the grab loop, the status poll and the stop path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.ASCOM;

namespace RenreVia.Cameras.ASCOM
{
    partial class NewCameraProxy : CameraProxyBase
    {
        /// <summary>
        /// Lets IsExposing log its CameraState failure only once; it is cleared after the first
        /// warning and never set back.
        /// </summary>
        private bool _firstTimeWarning=true;
        /// <summary>
        /// Held by both the AdditionalStatus getter and BeginStopPreview, so a status read cannot
        /// interleave with clearing _runPreview and terminating an exposure.
        /// </summary>
        private readonly object _stopLock = new object();
        /// <summary>
        /// Driver handle. It is set to null on construction failure and in Dispose, which is why
        /// several paths check it before use.
        /// </summary>
        private Camera _camera;
        /// <summary>
        /// True between SetupGrabThread and BeginStopPreview. GrabFrame checks it before starting
        /// and inside its polling loop, so a stop ends the wait within about 10 ms.
        /// </summary>
        private bool _runPreview;
        /// <summary>
        /// Exposure length in seconds, copied from the exposure control; GrabFrame multiplies it by
        /// 1000 for the frame's ExposureMs.
        /// </summary>
        private double _duration;
        private IPreviewControl _previewControl;
        /// <summary>
        /// NumX captured in SetupGrabThread; CreateFrameFrom compares the image's first dimension
        /// with it to decide whether to transpose.
        /// </summary>
        private int _width;
        private int _bytesPerPixel;
        private bool _canAbortExposure;
        /// <summary>
        /// Left shift applied to every pixel so that a driver depth below the output depth fills
        /// the top bits; for a 12-bit camera stored in 16 bits it is 4.
        /// </summary>
        private int _bitShift = 0;
        private DiscreteValuePropertyControl _coolerControl ;
        private DoubleReadOnlyPropertyControl _tempControl;
        private RenreVia.Base.PropertyControls.DoublePropertyControl _targetTempControl;
        private DoubleReadOnlyPropertyControl _coolerPower;
        private bool _forceDebayerOptionAvailable;
        private ResolutionPropertyControl _resolutionPropertyControl;
        private IntPropertyControl _panControl;
        private IntPropertyControl _tiltControl;
        /// <summary>
        /// Colour space found by a test exposure when the driver reports no sensor type. Null means
        /// not probed yet, and the options dialog resets it to null.
        /// </summary>
        private ColourSpaceId? _cachedColourSpace = null;
        private IntegerGainControl _intGainControl;
        private DiscreteGainsControl _discreteGainControl;
        private string _cameraName;
        /// <summary>
        /// Stays at zero size when the driver cannot report a pixel size.
        /// </summary>
        private SizeF _pixelSize;
        private IBinInformation _binControl;

        /// <summary>
        /// Connects to the driver identified by the device tag. If setting Connected throws, the
        /// driver's setup dialog is shown and one more connect is tried; a second failure falls to
        /// the outer handlers. A NotConnectedException is rethrown unchanged, while any other
        /// failure is wrapped in an InvalidOperationException naming the device. In both cases
        /// _camera is cleared first.
        /// </summary>
        public NewCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            try
            {
                // Connect to the camera device
                _camera = new Camera(dtd.DeviceTag as string);
                _cameraName = dtd.DeviceName;
                try
                {
                    _camera.Connected = true;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Connecting ASCOM camera");
                    // If the Connected setter throws, show the driver setup and try again
                    _camera.SetupDialog();
                    _camera.Connected = true;
                }
                // Add model name from ASCOM if present
                try
                {
                    var sensorName = _camera.SensorName;
                    // The sensor name is appended in brackets only when it adds something; empty
                    // names and names equal to the device name are skipped.
                    if (!string.IsNullOrEmpty(sensorName) && sensorName != dtd.DeviceName)
                    {
                        AppendToName($"[{sensorName}]");
                    }
                }
                catch (Exception)
                {
                    // Never mind, it's be nice though
                    Logger.Info(dtd.DeviceName + " does not implement SensorName, shame...");
                }

                try
                {
                    // Read the pixel size
                    _pixelSize = new SizeF((float)_camera.PixelSizeX, (float)_camera.PixelSizeY);
                }
                catch (Exception)
                {
                    Logger.Info(dtd.DeviceName + " does not implement PixelSize, shame... ");
                    // Doesn't matter, we'll ignore it
                }
            }
            catch (NotConnectedException notConnected)
            {
                Logger.Error(notConnected, "No connection to ASCOM camera " + dtd.DeviceName);
                _camera = null;
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Creating ASCOM camera " + dtd.DeviceName);
                _camera = null;
                throw new InvalidOperationException("Failed to initialize ASCOM camera ('" + dtd.DeviceName + "')", ex);
            }
        }

        /// <summary>
        /// Disconnects only when the driver still reports a connection, then drops the reference.
        /// The suppression covers _camera because it is released this way rather than disposed.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_camera")]
        protected override void Dispose(bool disposing)
        {
            if (_camera != null)
            {
                if (_camera.Connected)
                {
                    _camera.Connected = false;
                }
                _camera = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stores the preview control first because every builder below passes it to the controls
        /// it creates; the four categories are filled in a fixed order.
        /// </summary>
        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            _previewControl = previewControl;
            var cm = new ControlMap();

            cm.Add(CategoryNames.CaptureFormatAndArea, GetVideoControls());
            cm.Add(CategoryNames.CameraControls, GetCameraControls());
            cm.Add(CategoryNames.ThermalControls, BuildThermalControls());
            cm.Add(CategoryNames.ImageControls, GetImageControls());

            return cm;
        }

        private List<IBasePropertyControl> GetVideoControls()
        {
            var result = new List<IBasePropertyControl>();

            // The bin control is built first because the resolution, pan and tilt controls all
            // take it. Drivers that report asymmetric binning get the control that allows separate
            // X and Y factors.
            _binControl = CanAsymmetricBin() ? (IBinInformation) new AsymmetricBinPropertyControl(new BinningFeature(new AscomCameraBinning(_camera)), _previewControl) : new BinPropertyControl(new BinningFeature(new AscomCameraBinning(_camera)), _previewControl);
            result.Add((IBasePropertyControl)_binControl);

            _resolutionPropertyControl = new ResolutionPropertyControl(_previewControl, _binControl, _camera);
            
            result.Add(_resolutionPropertyControl);
            result.Add(new AscomColourSpacePropertyControl(GetColourSpace, _previewControl));
            result.Add(new OutputFormatChooser("fits"));

            // Pan and tilt both read the current resolution and binning, so they must be built
            // after those two controls.
            _panControl = new IntPropertyControl(new PanFeature(_camera, _resolutionPropertyControl, _binControl), _previewControl)
            {
                Id = CommonPropertyIDs.Pan,
            };
            result.Add(_panControl);

            _tiltControl = new IntPropertyControl(new TiltFeature(_camera, _resolutionPropertyControl, _binControl), _previewControl)
            {
                Id = CommonPropertyIDs.Tilt,
            };
            result.Add(_tiltControl);

            return result;
        }

        /// <summary>
        /// A driver that throws here is treated as not supporting asymmetric binning, so
        /// GetVideoControls falls back to the symmetric bin control.
        /// </summary>
        private bool CanAsymmetricBin()
        {
            try
            {
                return _camera.CanAsymmetricBin;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ASCOM Driver bug - can't reply to CanAsymmetricBin correctly, assuming no");
            }
            return false;
        }

        /// <summary>
        /// Each thermal control is added only when the driver can answer for it. Readable
        /// properties are probed with NoExceptionFrom, and the others use the driver's Can flags.
        /// Read-only controls get a setter that does nothing. Target and sensor temperatures use a
        /// range of -50 to 50; heat sink temperature and cooler power use 0 to 100.
        /// </summary>
        private List<IBasePropertyControl> BuildThermalControls()
        {
            var result = new List<IBasePropertyControl>();

            // A cooler switch is offered only if reading CoolerOn does not throw; its "Off"/"On"
            // values are mapped to false/true.
            if (NoExceptionFrom(() => _camera.CoolerOn))
            {
                _coolerControl = new DiscreteValuePropertyControl(
                    new LambdaBoolAsEnumFeature(ControlNames.Cooler, (b) => _camera.CoolerOn = b, () => _camera.CoolerOn, "Off", "On"), _previewControl,
                    false);
                result.Add(_coolerControl);
            }

            if (_camera.CanSetCCDTemperature)
            {
                _targetTempControl = new RenreVia.Base.PropertyControls.DoublePropertyControl(
                    new LambdaDoubleFeature(ControlNames.TargetTemperature, d => _camera.SetCCDTemperature = d, ()
                        => _camera.SetCCDTemperature, -50, 50.0), null, _previewControl);
                result.Add(_targetTempControl);
            }

            if (NoExceptionFrom(() => _camera.CCDTemperature))
            {
                _tempControl = new DoubleReadOnlyPropertyControl(
                    new LambdaDoubleFeature(ControlNames.Temperature, d => { }, () => _camera.CCDTemperature,
                        -50, 50.0), _previewControl)
                {
                    Id = CommonPropertyIDs.Temperature
                };
                result.Add(_tempControl);
            }

            if (NoExceptionFrom(() => _camera.HeatSinkTemperature))
            {
                result.Add(new DoubleReadOnlyPropertyControl(
                    new LambdaDoubleFeature(ControlNames.HeatSinkTemperature, d => { }, () => _camera.HeatSinkTemperature,
                        0, 100.0), _previewControl));
            }
            if (_camera.CanGetCoolerPower)
            {
                _coolerPower = new DoubleReadOnlyPropertyControl(
                    new LambdaDoubleFeature(ControlNames.CoolerPower, d => { }, () => _camera.CoolerPower, 0, 100.0),
                    _previewControl);
                result.Add(_coolerPower);
            }

            return result;
        }

        /// <summary>
        /// Returns thermal status only while previewing, connected and with an available cooler
        /// switch; otherwise it returns null. When the cooler value equals its first available
        /// value, cooler power is reported as 0 whatever the driver says. Target temperature is
        /// truncated to an int, so -10.7 becomes -10.
        /// </summary>
        public override AdditionalStatus AdditionalStatus
        {
            get
            {
                lock (_stopLock)
                {
                    if (_runPreview)
                    {
                        if (_camera?.Connected ?? false)
                        {
                            // The null-conditional reads below cover thermal controls the driver
                            // never offered, reporting 0.0 for them.
                            Refresh(_tempControl);
                            if (_coolerControl != null && _coolerControl.Available)
                            {
                                Refresh(_coolerPower);

                                return new AdditionalStatus()
                                {
                                    ThermalStatus = new ThermalStatus()
                                    {
                                        Temperature = _tempControl?.Value ?? 0.0,
                                        CoolerPower = (int)(_coolerControl.Value ==
                                                            _coolerControl.AvailableValues.First()
                                            ? 0.0
                                            : _coolerPower?.Value ?? 0.0),
                                        TargetTemperature = (int)(_targetTempControl?.Value ?? 0.0),
                                    }
                                };

                            }
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Calls the getter only to see whether it throws, and discards the returned value. Used
        /// for optional driver properties, and in DetermineColourSpaceFromSensorType also to carry
        /// out an assignment inside the probe.
        /// </summary>
        private static bool NoExceptionFrom(Func<object> func)
        {
            try
            {
                func();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Builds the options button that opens the driver setup, an optional gain control, and the
        /// exposure control. The exposure control's initial value also seeds _duration, so the
        /// first frame uses it.
        /// </summary>
        private List<IBasePropertyControl> GetCameraControls()
        {
            var result = new List<IBasePropertyControl>();
            var optionsControl = new CommandControl(ControlNames.Options);
            optionsControl.Executed += cc_Executed;

            result.Add(optionsControl);

            var gainControl = BuildGainControl();
            if (gainControl != null)
                result.Add(gainControl);

            var exposure = new ExposurePropertyControl(CameraExposureResolution())
            {
                Default = 1,
                Name = ControlNames.Exposure,
                Id = CommonPropertyIDs.Exposure,
                Logarithmic = true,
                Minimum = GetMinimumExposure(),
                Maximum = GetMaximumExposure()
            };
            // Starts at 1 s clamped into the driver range: with a maximum of 0.5 s it becomes 0.5,
            // and with a minimum of 2 s it becomes 2.
            exposure.Value = Math.Max(Math.Min(1.0, exposure.Maximum), exposure.Minimum);
            _duration = exposure.Value;

            // Subscribed after the initial value is set, so setting the default does not run
            // ExposureChanged.
            exposure.Changed += ExposureChanged;

            result.Add(exposure);

            return result;
        }

        /// <summary>
        /// Returns 0 when the driver throws, and that 0 is what the exposure control receives as
        /// its resolution.
        /// </summary>
        private double CameraExposureResolution()
        {
            try
            {
                return _camera.ExposureResolution;
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Failed to get ExposureResolution from ASCOM camera");
                return 0;
            }
        }

        /// <summary>
        /// A reported minimum of 0 becomes 0.1 s, while a driver that throws gets 0.001 s.
        /// </summary>
        private double GetMinimumExposure()
        {
            try
            {
                var result = _camera.ExposureMin;
                return result == 0 ? 0.1 : result;
            }
            catch (Exception)
            {
                return 0.001;
            }
        }

        /// <summary>
        /// A reported maximum of 0 and a throwing driver both give 1000 s.
        /// </summary>
        private double GetMaximumExposure()
        {
            try
            {
                var result = _camera.ExposureMax;
                return result == 0 ? 1000 : result;
            }
            catch (Exception)
            {
                return 1000;
            }
        }

        /// <summary>
        /// Null signals that the driver does not report a sensor type, which makes GetColourSpace
        /// fall back to a test exposure.
        /// </summary>
        private SensorType? GetSensorType()
        {
            try
            {
                return _camera.SensorType;
            }
            catch (Exception)
            {
                // Never mind, not important
            }
            return null;
        }

        /// <summary>
        /// Works out the colour space from the sensor type, or from a cached test exposure when
        /// there is none, then derives the bit depth from MaxADU. The real depth is rounded up to
        /// whole bytes and the difference becomes _bitShift. MaxADU 4095 gives 12 bits, 2 bytes, 16
        /// output bits and a shift of 4; 65535 gives 16 bits and no shift. As side effects it sets
        /// _bytesPerPixel, _bitShift and whether forced debayering is offered.
        /// </summary>
        private ColourSpace GetColourSpace()
        {
            ColourSpaceId colourSpace = ColourSpaceId.Mono;
            var sensorType = GetSensorType();
            if (sensorType != null)
            {
                colourSpace = DetermineColourSpaceFromSensorType(sensorType, colourSpace);
            }
            else
            {
                // Driver didn't give us any info about the sensor type...
                // We need to determine the capabilities of the camera by
                // starting a dummy exposure, since we can't tell the colour
                // space if the camera is capable of oth Mono and Bayer in
                // its current configuration
                if (_cachedColourSpace == null)
                {
                    _cachedColourSpace = DetermineColourSpaceFromExposure();
                }
                // The cached result is reused on later calls, so the test exposure runs at most
                // once until the options dialog clears it.
                colourSpace = (ColourSpaceId)_cachedColourSpace;
            }

            var maxAdu = _camera.MaxADU;
            if (maxAdu == 255 && Name.ToUpper().Contains("QHYCCD") && _camera.FullWellCapacity == 65535)
            {
                // QHY cameras don't provide a MaxADU value and default to 255
                // in their driver so we need to see if we can work out the real
                // value. MaxADU doesn't give us an easy way to check the actual
                // bit depth so we use a combination of the camera name and
                // the FullWellCapacity
                maxAdu = 65535;
            }

            // Determine the bit depth
            var realBitDepth = (int)Math.Ceiling(Math.Log(maxAdu) / Math.Log(2));
            // Integer rounding up to whole bytes: 8 bits gives 1, and 9 to 16 bits give 2.
            _bytesPerPixel = (realBitDepth + 7) / 8;
            var outputBitDepth = _bytesPerPixel * 8;

            _bitShift = outputBitDepth - realBitDepth;

            // Forced debayering is offered only when the result is mono;
            // ForceDebayerOptionAvailable at the end of the class exposes this flag.
            _forceDebayerOptionAvailable = (colourSpace == ColourSpaceId.Mono);

            // RGB reports three channels and every other space one; for example, RGB at 16 bits
            // per channel is named RGB48.
            return new ColourSpace(colourSpace,
                GetName(colourSpace, outputBitDepth), _bytesPerPixel,
                colourSpace == ColourSpaceId.RGB ? 3 : 1, false, outputBitDepth);
        }

        /// <summary>
        /// Starts a light exposure of ten times the minimum (0.01 s for a 0.001 s minimum) and
        /// waits up to 10 s for ImageReady, pumping UI messages so the window stays responsive. A
        /// three-dimensional ImageArray means RGB. A two-dimensional one, or any failure including
        /// the timeout, yields Mono.
        /// </summary>
        private ColourSpaceId DetermineColourSpaceFromExposure()
        {
            ColourSpaceId colourSpace;
            colourSpace = ColourSpaceId.Mono;
            try
            {
                _camera.StartExposure(GetMinimumExposure() * 10, true);
                SpinWait.SpinUntil(() =>
                {
                    // We need to be responsive, but don't want to call this too frequently...
                    Application.DoEvents();
                    return _camera.ImageReady;
                }, new TimeSpan(0, 0, 10));

                if (!_camera.ImageReady)
                    throw new InvalidOperationException("Could not get short exposure from camera to determine image type");

                colourSpace = _camera.ImageArray is int[,,] ? ColourSpaceId.RGB : ColourSpaceId.Mono;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to complete ASCOM exposure to determine colour space - assuming MONO");

            }

            return colourSpace;
        }

        /// <summary>
        /// Maps the ASCOM sensor type onto a colour space. For RGGB sensors the Bayer pattern
        /// follows the offset X + 2 * Y: X=1, Y=0 gives 1 and GRBG; X=0, Y=1 gives 2 and GBRG; both
        /// 1 gives 3 and BGGR. An offset outside 0 to 3 keeps the incoming value.
        /// </summary>
        private ColourSpaceId DetermineColourSpaceFromSensorType(SensorType? sensorType, ColourSpaceId colourSpace)
        {
            switch (sensorType)
            {
                case SensorType.Monochrome:
                    colourSpace = ColourSpaceId.Mono;
                    break;
                case SensorType.Color:
                    colourSpace = ColourSpaceId.RGB;
                    break;
                case SensorType.RGGB:
                    int offset = 0;
                    // The lambda assigns offset as a side effect. If either offset property
                    // throws, the probe fails and RGGB is assumed.
                    if (NoExceptionFrom(() => offset = _camera.BayerOffsetX + 2 * _camera.BayerOffsetY ))
                    {
                        switch (offset)
                        {
                            case 0:
                                colourSpace = ColourSpaceId.Bayer_RGGB;
                                break;
                            case 1:
                                colourSpace = ColourSpaceId.Bayer_GRBG;
                                break;
                            case 2:
                                colourSpace = ColourSpaceId.Bayer_GBRG;
                                break;
                            case 3:
                                colourSpace = ColourSpaceId.Bayer_BGGR;
                                break;
                        }
                    }
                    else
                    {
                        // Assume a guess
                        colourSpace = ColourSpaceId.Bayer_RGGB;
                    }
                    break;
                case SensorType.CMYG:
                case SensorType.CMYG2:
                case SensorType.LRGB:
                    // Unsupported colour spaces
                    colourSpace = ColourSpaceId.Mono;
                    break;
                // Any sensor type not listed throws, and the exception propagates out of
                // GetColourSpace.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return colourSpace;
        }

        /// <summary>
        /// Builds the format label from the per-channel depth. RGB multiplies it by three, so 8
        /// bits gives RGB24; mono at 16 bits gives MONO16; all four Bayer patterns share the RAW
        /// label with the per-pixel depth.
        /// </summary>
        private static string GetName(ColourSpaceId colourSpace, int bitDepth)
        {
            switch (colourSpace)
            {
                case ColourSpaceId.Mono:
                    return $"MONO{bitDepth}";
                case ColourSpaceId.RGB:
                    return $"RGB{bitDepth * 3}";
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_BGGR:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                    return $"RAW{bitDepth}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(colourSpace));
            }
        }

        /// <summary>
        /// Records the new duration, then tries to end the running exposure so the change applies
        /// to the next frame. A StopExposure that reaches idle within 15 s ends the handler here.
        /// Otherwise an abort is tried only when aborting was found possible and the old exposure
        /// was longer than 2.5 s, so changing from 10 s to 1 s aborts while changing from 1 s does
        /// not.
        /// </summary>
        private void ExposureChanged(object sender, EventArgs e)
        {
            var exposure = (DoublePropertyControl)sender;
            // The old value is kept because the abort decision depends on the exposure already
            // running, not the new one.
            var oldDuration = _duration;
            _duration = exposure.Value;
            if (_camera.CanStopExposure)
            {
                _camera.StopExposure();
                if (SpinWait.SpinUntil(() => _camera.CameraState == CameraStates.cameraIdle,
                        TimeSpan.FromSeconds(15)))
                    return;
            }

            // Can't stop it (or couldn't within 15s),
            // if we're exposing for more than 2.5s then the expose method will block for a
            // while anyway giving poor control over the app, so we'll attempt to abort the actual
            // exposure.
            if (_canAbortExposure && oldDuration > 2.5)
            {
                try
                {
                    _camera.AbortExposure();
                    SpinWait.SpinUntil(() => _camera.CameraState == CameraStates.cameraIdle,
                        TimeSpan.FromSeconds(15));
                }
                catch (Exception)
                {
                    // Don't care...
                }
            }
        }

        /// <summary>
        /// Prefers a numeric gain range, then a list of named gains, and returns null if neither
        /// offers more than one choice. The numeric control is logarithmic only when the camera
        /// name contains the text checked here. A driver whose DriverInfo matches the simulator
        /// text checked below gets no discrete gain control. Whichever control is built is also
        /// kept in a field so GetGainValue can read it.
        /// </summary>
        private IBasePropertyControl BuildGainControl()
        {
            try
            {
                var minGain = _camera.GainMin;
                var maxGain = _camera.GainMax;
                var logGainHack = _cameraName.Contains("DSLR");
                // Equal or inverted limits, such as 0/0, give no usable range, so the discrete
                // list is tried next.
                if (minGain < maxGain)
                {
                    return _intGainControl = new IntegerGainControl(_camera, minGain, maxGain) { Logarithmic = logGainHack };
                }

                Logger.Warn($"Ascom driver has gain min/max of {minGain}/{maxGain}");
            }
            catch (Exception e)
            {
                Logger.Warn(e, "ASCOM driver did not support gain min/max ");
            }

            if (_camera.DriverInfo.ToLower().Contains("camera v2 simulator"))
            {
                return null;
            }
            try
            {
                var gains = _camera.Gains;
                if (gains != null && gains.Count > 1)
                {
                    return _discreteGainControl = new DiscreteGainsControl(_camera, gains);
                }

                Logger.Warn("Ascom driver supported only a single discrete gain");
            }
            catch (Exception e)
            {
                Logger.Warn(e, "ASCOM driver did not support discrete gains ");
            }

            return null;
        }
        /// <summary>
        /// The image controls category is left empty.
        /// </summary>
        private static List<IBasePropertyControl> GetImageControls()
        {
            return new List<IBasePropertyControl>();
        }

        /// <summary>
        /// Options button handler; preview is stopped while the driver setup dialog is open. If the
        /// dialog throws, the camera is disconnected, the dialog is shown again and the camera
        /// reconnected. Afterwards the connection is ensured and the cached colour space cleared,
        /// so a changed driver configuration is probed again. The resolution and colour controls
        /// are refreshed before preview restarts.
        /// </summary>
        private void cc_Executed(object sender, EventArgs e)
        {
            _previewControl.StopPreview("ASCOM setup dialog");
            try
            {
                _camera.SetupDialog();
            }
            catch (Exception)
            {
                _camera.Connected = false;
                _camera.SetupDialog();
                _camera.Connected = true;

            }

            if (!_camera.Connected)
                _camera.Connected = true;
            
            _cachedColourSpace = null;
            _resolutionPropertyControl.Refresh();
            _colourControl.Refresh();

            _previewControl.StartPreview();
        }

        /// <summary>
        /// Pushes the selected size to the driver and reads NumX and NumY back into the resolution
        /// control. Pan, tilt and the start offset are reset to zero, so each run starts at the
        /// sensor origin. _width is captured here for the transpose check in CreateFrameFrom.
        /// </summary>
        protected override void SetupGrabThread()
        {
            _camera.NumX = _resolutionPropertyControl.GetSize().Width;
            _camera.NumY = _resolutionPropertyControl.GetSize().Height;
            _resolutionPropertyControl.SetActualSize(_camera.NumX, _camera.NumY);
            _panControl.Value = 0;
            _tiltControl.Value = 0;
            _camera.StartX = 0;
            _camera.StartY = 0;
            _runPreview = true;
            _width = _camera.NumX;
            
            // Aborting is allowed only when CameraState and CanAbortExposure both read without
            // throwing and CanAbortExposure is true; the abort paths wait on CameraState to reach
            // idle.
            _canAbortExposure = (NoExceptionFrom(() => _camera.CameraState) &&
                                NoExceptionFrom(() => _camera.CanAbortExposure) &&
                                _camera.CanAbortExposure);
            
        }
        
        /// <summary>
        /// Pauses one second during grab thread teardown.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            Thread.Sleep(1000);
        }
        /// <summary>
        /// Clearing _runPreview under the lock lets the GrabFrame loop return null at its next
        /// check, and the running exposure is then ended.
        /// </summary>
        protected override void BeginStopPreview()
        {
            lock (_stopLock)
            {
                _runPreview = false;
                if (_camera != null)
                {
                    TryToTerminateAnyExposure();

                }
            }
        }

        /// <summary>
        /// Does nothing unless IsExposing reports an active exposure, and a throwing CameraState
        /// counts as active. It aborts when allowed and otherwise stops, then waits up to 15 s for
        /// idle. Any exception is swallowed, so stopping preview does not fail at this step.
        /// </summary>
        private void TryToTerminateAnyExposure()
        {
            if (!IsExposing())
                return;
            try
            {
                if (_canAbortExposure)
                {
                    _camera.AbortExposure();
                    SpinWait.SpinUntil(() => _camera.CameraState == CameraStates.cameraIdle, TimeSpan.FromSeconds(15));
                }
                else
                {
                    _camera.StopExposure();
                    SpinWait.SpinUntil(() => _camera.CameraState == CameraStates.cameraIdle, TimeSpan.FromSeconds(15));
                }
            }
            catch (Exception)
            {
                // Abort threw, probably already done... :-/
            }
            
        }

        /// <summary>
        /// Rejects a zero width or height before refreshing the colour control and handing over to
        /// the base start.
        /// </summary>
        protected override void BeginStartPreview()
        {
            var size = _resolutionControl.GetSize();
            if (size.Width == 0 || size.Height == 0)
                throw new InvalidOperationException("The camera has zero width and/or height output selected. You need to adjust the ASCOM driver settings.");
            _colourControl.Refresh();
            base.BeginStartPreview();
        }

        /// <summary>
        /// Clamps factors of 1 or less to 1, so 0 and -2 both become 1 while 3 stays 3.
        /// </summary>
        private static int SanitizeBinningFactor(short factor)
        {
            return factor <= 1 ? 1 : factor;
        }

        /// <summary>
        /// Grabs one frame per call: start an exposure, poll ImageReady every 10 ms, then convert
        /// ImageArray. Returns null when preview has stopped, when the loop ended without an image,
        /// or when the conversion drops the frame. Every other failure is logged and rethrown.
        /// </summary>
        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            try
            {
                if (!_runPreview)
                    return null;

                try
                {
                    StartExposure();
                }
                catch (Exception)
                {
                    // ATIK throws off an error if you try to start an exposure while it's alraedy downloading an exposure!
                    if (Name.Contains("Atik") && _camera.CameraState != CameraStates.cameraIdle)
                    {
                        // Only when the name contains the text checked above and the camera is
                        // busy: wait up to 10 s for idle and retry once. Any other failure is
                        // rethrown.
                        SpinWait.SpinUntil(() => _camera.CameraState == CameraStates.cameraIdle, 10000);
                        StartExposure();
                    }
                    else
                    {
                        throw;
                    }

                }

                // When aborting is possible, an idle or error state also ends the wait, so an
                // exposure that stopped without an image does not keep the loop spinning.
                while (_camera != null && !_camera.ImageReady)
                {
                    if (_canAbortExposure && !IsExposing())
                        break;
                    Thread.Sleep(10);
                    if (!_runPreview) return null;
                }

                // Taken after the image is ready, so it marks the end of the exposure rather than
                // its start.
                var frmTime = HighResolutionDateTime.UtcNow;
                if (_camera != null && _camera.ImageReady)
                {
                    var array = _camera.ImageArray;
                    var frame = CreateFrameFrom(array, frmTime);
                    if (frame?.Info != null)
                    {
                        frame.Info.CameraName = _cameraName;
                        frame.Info.ExposureMs = _duration * 1000.0;
                        frame.Info.PixelSize = _pixelSize;
                        frame.Info.SensorTemp = _tempControl?.Value;
                        frame.Info.XBinning = _binControl.BinX;
                        frame.Info.YBinning = _binControl.BinY;
                        // Metadata records the settings at the time of the grab, including the
                        // current bin factors and gain.
                        frame.Info.Gain = GetGainValue();
                    }
                    return frame;
                }
                return null;
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "ASCOM grab frame failed");
                throw;
            }
        }

        /// <summary>
        /// Integer gain takes precedence over discrete gain. A discrete gain name that does not
        /// parse as a number gives null.
        /// </summary>
        private float? GetGainValue()
        {
            if (_intGainControl != null)
            {
                return (float)_intGainControl.Value;
            }

            if (_discreteGainControl != null && Single.TryParse(_discreteGainControl.Value, out float rv))
            {
                return rv;
            }

            return null;
        }

        /// <summary>
        /// Retries once after a failure unless the driver is in its error state. It waits up to 15
        /// s for idle, or for _camera to be cleared, and a second failure propagates.
        /// </summary>
        private void StartExposure()
        {
            try
            {
                _camera.StartExposure(_duration, true);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Caught exception from ASCOM StartExposure, camera state now " + _camera.CameraState);
                var state = _camera.CameraState;
                if (state == CameraStates.cameraError)
                {
                    // Just rethrow, it's really in error state
                    throw;
                }
                // Let's give it a few seconds to recover, then try anyway
                SpinWait.SpinUntil(() => _camera == null || _camera.CameraState == CameraStates.cameraIdle,
                    new TimeSpan(0, 0, 15));
                _camera?.StartExposure(_duration, true);
            }
        }

        /// <summary>
        /// Waiting, exposing, reading and downloading count as busy; idle and error do not. A
        /// throwing CameraState is treated as busy, with a warning logged only the first time.
        /// </summary>
        private bool IsExposing()
        {
            try
            {
                switch (_camera.CameraState)
                {
                    case CameraStates.cameraIdle:
                        return false;
                    case CameraStates.cameraWaiting:
                        return true;
                    case CameraStates.cameraExposing:
                        return true;
                    case CameraStates.cameraReading:
                        return true;
                    case CameraStates.cameraDownload:
                        return true;
                    case CameraStates.cameraError:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                if (_firstTimeWarning)
                {
                    _firstTimeWarning = false;
                    Logger.Warn(e, "ASCOM camera threw when asked for CameraState, assuming still exposing and that ImageReady is accurate.");
                }
                return true;
            }
        }

        /// <summary>
        /// Converts the driver image into a frame. Values are shifted left by _bitShift to fill the
        /// output depth (4095 &lt;&lt; 4 = 65520 for a 12-bit camera stored in 16 bits). 2-D and
        /// 3-D arrays are transposed when their first dimension equals the captured width. The
        /// Shorten result is then size-checked and copied. A size mismatch returns null; an image
        /// that is none of the three int array types leaves the frame unwritten and still returns
        /// it.
        /// </summary>
        private BufferFrame CreateFrameFrom(object image, DateTime frameTimestamp)
        {
            var frame = CreateFrame();
            frame.Info.EndTimeStamp = frameTimestamp;
            if (image is int[,])
            {
                var array = (int[,])image;
                if (_bitShift != 0)
                {
                    for (int i = 0; i < array.GetLength(0); ++i)
                    {
                        for (int j = 0; j < array.GetLength(1); ++j)
                        {
                            array[i, j] <<= _bitShift;
                        }
                    }
                }
                // ASCOM image arrays are indexed [x, y]; transposing to [y, x] puts rows in memory
                // order. A name match with the model text checked here forces the transpose
                // whatever the width.
                if (array.GetLength(0) == _width || Name.ToUpper().Contains("CMOS QHY5"))
                {
                    array = Transpose(array);
                }
                var shortened = Shorten(array);
                if (!ValidateDataSize(shortened, frame))
                {
                    return null;
                }
                WriteImage2D(shortened, frame);
            }
            else if (image is int[,,])
            {
                var array = (int[,,])image;
                if (_bitShift != 0)
                {
                    for (int i = 0; i < array.GetLength(0); ++i)
                    {
                        for (int j = 0; j < array.GetLength(1); ++j)
                        {
                            for (int k = 0; k < array.GetLength(2); ++k)
                            {
                                array[i, j, k] <<= _bitShift;
                            }
                        }
                    }
                }
                // 3-D arrays swap only the first two indices and keep the plane index last.
                if (array.GetLength(0) == _width)
                {
                    array = Transpose(array);
                }
                var shortened = Shorten(array);
                if (!ValidateDataSize(shortened, frame))
                {
                    return null;
                }
                
                WriteImage3D(shortened, frame);
            }
            else if (image is int[])
            {
                var array = (int[])image;
                if (_bitShift != 0)
                {
                    for (int i = 0; i < array.GetLength(0); ++i)
                    {
                        array[i] <<= _bitShift;
                    }
                }
                var shortened = Shorten(array);

                if (!ValidateDataSize(shortened, frame))
                {
                    return null;
                }

                WriteImage1D(shortened, frame);
            }
            return frame;
        }

        /// <summary>
        /// Counts only the first two dimensions, so a 3-D source is compared by its x*y pixel
        /// positions rather than by all its values. For example, a 1-D array of 1,000,000 elements
        /// matches a 1000x1000 frame.
        /// </summary>
        private static bool ValidateDataSize(Array source, BufferFrame target)
        {
            var sourceCountRank = source.Rank;
            var sourceCount = source.GetLength(0);
            if (sourceCountRank > 1)
                sourceCount *= source.GetLength(1);
            var destCount = target.Info.Width * target.Info.Height;
            if (destCount != sourceCount)
            {
                Logger.Warn(
                    $"Dropping frame due to pixel count mismatch - {sourceCountRank}d source array, source had {sourceCount} pixels, dest {destCount}");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Copies the raw bytes of a byte, ushort or int array into the frame buffer, at 1, 2 or 4
        /// bytes per element. fixed pins the array so its address stays valid during the copy. Any
        /// other element type copies nothing.
        /// </summary>
        private static void WriteImage1D(Array data, BufferFrame target)
        {
            unsafe
            {
                using (var tgt = target.GetBufferLease())
                {
                    var count = GetElementCount(data);
                    if (data is byte[])
                    {
                        fixed (byte* src = (byte[])data)
                        {
                            NativeMethods.RtlMoveMemoryUnchecked(tgt.Buffer, new IntPtr(src), count);
                        }
                    }
                    if (data is ushort[])
                    {
                        fixed (ushort* src = (ushort[]) data)
                        {
                            NativeMethods.RtlMoveMemoryUnchecked(tgt.Buffer, new IntPtr(src), count*2);
                        }
                    }

                    if (data is int[])
                    {
                        fixed (int* src = (int[])data)
                        {
                            NativeMethods.RtlMoveMemoryUnchecked(tgt.Buffer, new IntPtr(src), count * 4);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Multiplies the lengths of all dimensions, so [3000, 2000] gives 6,000,000; the product
        /// is computed as int and then cast to uint.
        /// </summary>
        private static uint GetElementCount(Array data)
        {
            var count = 1;
            for (int rnk = 0; rnk < data.Rank; ++rnk)
            {
                count *= data.GetLength(rnk);
            }

            return (uint)count;
        }
        /// <summary>
        /// Casts each int to ushort, keeping its low 16 bits, so 70000 becomes 4464; the two
        /// pointers advance together for count elements.
        /// </summary>
        private static unsafe void ShortenIntToUshort(ushort* dstbuf, int* srcbuf, int count)
        {
            var dstbufptr = dstbuf;
            var srcbufptr = srcbuf;
            for (var i = 0; i < count; ++i, ++dstbufptr, ++srcbufptr)
                *dstbufptr = (ushort)(*srcbufptr);
        }
        /// <summary>
        /// Same walk for bytes: only the low 8 bits are kept, so 300 becomes 44.
        /// </summary>
        private static unsafe void ShortenIntToByte(byte* dstbuf, int* srcbuf, int count)
        {
            var dstbufptr = dstbuf;
            var srcbufptr = srcbuf;
            for (var i = 0; i < count; ++i, ++dstbufptr, ++srcbufptr)
                *dstbufptr = (byte)(*srcbufptr);
        }
        /// <summary>
        /// Swaps the first two indices and keeps the third, so a [4,3,3] array becomes [3,4,3].
        /// </summary>
        private static int[,,] Transpose(int[,,] a)
        {
            var xdim = a.GetLength(0);
            var ydim = a.GetLength(1);
            var zdim = a.GetLength(2);
            var output = new int[ydim, xdim, zdim];
            for (var x = 0; x < xdim; x++)
            {
                for (var y = 0; y < ydim; y++)
                {
                    for (var z = 0; z < zdim; z++)
                    {
                        output[y, x, z] = a[x, y, z];
                    }
                }
            }
            return output;
        }
        /// <summary>
        /// Swaps the indices of a 2-D array, so [3000,2000] becomes [2000,3000].
        /// </summary>
        private static int[,] Transpose(int[,] a)
        {
            var xdim = a.GetLength(0);
            var ydim = a.GetLength(1);
            var output = new int[ydim, xdim];
            for (var x = 0; x < xdim; x++)
            {
                for (var y = 0; y < ydim; y++)
                {
                    output[y, x] = a[x, y];
                }
            }
            return output;
        }

        /// <summary>
        /// Reports the flag set by GetColourSpace; it stays false until that method has run.
        /// </summary>
        public override bool ForceDebayerOptionAvailable => _forceDebayerOptionAvailable;
    }
}
