/*
 * Drives one camera through the native PelroliaCam wrapper as a still-capable camera proxy. The
 * constructor opens the device and sets defaults. GetControlsImpl builds the UI controls by
 * category, choosing each one from the model's flag bits. SetupGrabThread maps the chosen colour
 * space to SDK options, allocates a native staging buffer and starts pull mode with CamCallback.
 * The callback signals _frameReadEvent and bumps _frameReadCount; GrabFrame waits on that event,
 * pulls the image into the staging buffer and copies it into a frame. Exposure events and
 * still/live mode switches turn software-trigger mode on or off, and per-exposure timeouts make
 * GrabFrame restart streaming or reopen the camera.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Pelrolia
{
    /// <summary>
    /// Holds the open camera, its native buffer and the flags that coordinate the grab thread, the
    /// SDK callback thread and the exposure events.
    /// </summary>
    internal class PelroliaCameraProxy : StillCapableCameraProxy
    {
        /// <summary>
        /// dtd.DeviceTag must be a PelroliaCam.Instance, otherwise the cast throws. _usb3 is true
        /// only when the USB 3.0 flag is set and the USB 3.0-over-2.0 flag is clear.
        /// GetMaxFrameDelay reads it to choose the short 5-second delay.
        /// </summary>
        public PelroliaCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            _id = (PelroliaCam.Instance)dtd.DeviceTag;
            _cam = new PelroliaCam();
            _name = dtd.DeviceName;
            _usb3 = ((_id.model.flag & PelroliaCam.eFLAG.FLAG_USB30) != 0x0 && (_id.model.flag & PelroliaCam.eFLAG.FLAG_USB30_OVER_USB20) == 0x0);
            
            _cam.Open(_id);

            // Integer division: a MaxSpeed of 3 gives a starting speed of 1.
            _cam.Speed = (ushort)(_cam.MaxSpeed / 2);
            _cam.ProcessMode = PelroliaCam.ePROCESSMODE.PROCESSMODE_FAST;

            _cam.HFlip = false;
            _cam.VFlip = false;
            // A failed pixel-size read is only logged. _pixelSize then stays at its default (0,0),
            // and that value goes into CreateFrame and into every frame's PixelSize.
            try {
                _pixelSize = _cam.GetPixelSize();
            }
            catch (Exception e) {
                Logger.Error(e, "Get Pelrolia Pixel Size");
            }
        }
        /// <summary>
        /// _disposed is set first so that a GrabFrame loop running at the same time sees it and
        /// returns null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            _cam.Close();
            _cam.Dispose();
            _frameReadEvent.Dispose();
            _stopGrabbingEvent.Dispose();
            Marshal.FreeHGlobal(_tempBuffer);
            // Zeroing the pointer records that the buffer is no longer owned.
            _tempBuffer = IntPtr.Zero;
            base.Dispose(disposing);
        }

        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            Logger.LogStart();
            // The categories are built in this order, so camera controls exist before thermal
            // controls, and both exist before colour controls read the process mode.
            var map = new ControlMap {
                { CategoryNames.CaptureFormatAndArea, GetVideoControls(previewControl) },
                { CategoryNames.CameraControls, GetCameraControls(previewControl) },
                { CategoryNames.ThermalControls, GetThermalControls(previewControl) },
                { CategoryNames.ImageControls, GetColourControls(previewControl) }
            };
            // Snapshot of the first four categories only. ResetCamera re-applies these values
            // after reopening, so the ST4 control added below is not re-applied.
            _controls = map.SelectMany(x=>x.Controls).ToList();

            var s4 = new PelroliaST4Control(_cam);
            if (s4.Available) map.Add(CategoryNames.MiscControls, new List<IBasePropertyControl>{s4});

            Logger.LogEnd();
            return map;
        }

        /// <summary>
        /// Builds the thermal controls only for TEC models. The on/off control is added only with
        /// FLAG_TEC_ON_OFF, and it is created before AddFanAndTemperature so the fan feature can
        /// receive it. For TEC models the fan and temperature appear here rather than under camera
        /// controls. The TEC voltage is cached for 5 seconds and read by AdditionalStatus.
        /// </summary>
        private List<IBasePropertyControl> GetThermalControls(IPreviewControl previewControl)
        {
            var result = new List<IBasePropertyControl>();
            if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_TEC) != 0x0)
            {
                _coolerTargetFeature = new CoolerTargetFeature(_cam);

                if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_TECONOFF) != 0x0)
                {
                    _coolerOnOffFeature = new CoolerOnOffFeature(_cam, _coolerTargetFeature);
                    result.Add(new DiscreteValuePropertyControl(_coolerOnOffFeature, null, previewControl));
                }
                result.Add(new DoublePropertyControl(_coolerTargetFeature, null, previewControl));
                AddFanAndTemperature(previewControl, result);
                _tecVoltage = new CachedItem<int>(() => _cam.GetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_TEC_VOLTAGE), TimeSpan.FromSeconds(5));
            }
            return result;
        }

        /// <summary>
        /// Hue, saturation, brightness, tint and colour temperature are created only when the
        /// sensor is not MonoMode. Their fields stay null otherwise, which
        /// UpdateDigitalProcessingControlState tolerates. Contrast, gamma, brightness and Negative
        /// are available whenever the output is not raw. Hue, saturation, tint and temperature also
        /// need a colour output (ShowColourControls).
        /// </summary>
        private List<IBasePropertyControl> GetColourControls(IPreviewControl previewControl)
        {
            var result = new List<IBasePropertyControl>();
            var showMonoColourControls = !_cam.MonoMode;
            var msg = "Turn on Digital Processing to enable this control";
            if (showMonoColourControls)
            {
                _hueControl = CreateIntProperty(ControlNames.Hue, i => _cam.Hue = i, () => _cam.Hue, -180, 180, 0, ShowColourControls, previewControl, msg);
                result.Add(_hueControl);
                _saturationControl = CreateIntProperty(ControlNames.Saturation, i => _cam.Saturation = i, () => _cam.Saturation, 0, 255, 128, ShowColourControls, previewControl, msg);
                result.Add(_saturationControl);
            }
            _contrastControl = CreateIntProperty(ControlNames.Contrast, i => _cam.Contrast = i, () => _cam.Contrast, -100, 100, 0, () => !_raw, previewControl, msg, CommonPropertyIDs.Contrast);
            result.Add(_contrastControl);
            if (showMonoColourControls)
            {
                _brightnessControl = CreateIntProperty(ControlNames.Brightness, i => _cam.Brightness = i, () => _cam.Brightness, -64, 64, 0, () => !_raw, previewControl, msg, CommonPropertyIDs.Brightness);
                result.Add(_brightnessControl);
            }
            _gammaControl = CreateIntProperty(ControlNames.Gamma, i => _cam.Gamma = i, () => _cam.Gamma, 20, 180, 100, () => !_raw, previewControl, msg, CommonPropertyIDs.Gamma);
            result.Add(_gammaControl);
            // Sets the enabled state once from the camera's current process mode, before the user
            // touches the ExtraControls selector.
            UpdateDigitalProcessingControlState((int)(uint)_cam.ProcessMode);
            result.Add(CreateExtraControlsProperty(previewControl));
            if (showMonoColourControls)
            {
                // One-push white balance with no completion callback; it is offered only when the
                // output is not raw.
                result.Add(new LambdaCommandControl(() => _cam.AwbOnePush(null), ControlNames.WhiteBalance, "Adjust"){AvailableSource = () => !_raw});
            }
            result.Add(CreateBoolProperty(ControlNames.Negative, b => _cam.Negative = b, () => _cam.Negative, () => !_raw, previewControl));
            if (showMonoColourControls)
            {
                result.Add(CreateIntProperty(ControlNames.ColourTint, i => _cam.Tint = i, () => _cam.Tint, 200, 2500, 1000, ShowColourControls, previewControl));
                result.Add(CreateIntProperty(ControlNames.ColourTemp, i => _cam.Temp = i, () => _cam.Temp, 2000, 15000, 6503, ShowColourControls, previewControl));
            }
            return result;
        }

        /// <summary>
        /// The selector index is cast straight to the process mode, so index 0 ("On (Slower)") must
        /// match the mode numbered 0 and index 1 the mode numbered 1.
        /// </summary>
        private DiscreteValuePropertyControl CreateExtraControlsProperty(IPreviewControl previewControl)
        {
            var result = new DiscreteValuePropertyControl(
                new LambdaIntAsEnumFeature(ControlNames.ExtraControls, SetProcessMode, () => (int)(uint)_cam.ProcessMode,
                    () => !_raw, new[] {"On (Slower)", "Off (Faster)"}),
                previewControl);
            result.ToolTip = "The controls below are only enabled if this is set to ON.";
            return result;
        }

        /// <summary>
        /// Changes the SDK mode, then enables or disables the dependent image controls to match.
        /// </summary>
        private void SetProcessMode(int i)
        {
            _cam.ProcessMode = (PelroliaCam.ePROCESSMODE) (uint) i;
            UpdateDigitalProcessingControlState(i);
        }

        /// <summary>
        /// Mode 0 enables the five processing controls and any other value disables them. The null
        /// checks cover controls that were never created on mono sensors.
        /// </summary>
        private void UpdateDigitalProcessingControlState(int i)
        {
            _brightnessControl?.SetEnabled(i == 0);
            _hueControl?.SetEnabled(i == 0);
            _saturationControl?.SetEnabled(i == 0);
            _contrastControl?.SetEnabled(i == 0);
            _gammaControl?.SetEnabled(i == 0);
        }

        /// <summary>
        /// Colour-only controls need both processed (non-raw) output and a colour colour space;
        /// SetupGrabThread sets both flags.
        /// </summary>
        private bool ShowColourControls()
        {
            return !_raw && _colour;
        }

        /// <summary>
        /// Models with hardware ROI, or whose name contains one of three listed fragments, get a
        /// resolution-plus-pan/tilt control. Every other model gets a plain discrete resolution
        /// list. The output format defaults to .avi.
        /// </summary>
        private List<IBasePropertyControl> GetVideoControls(IPreviewControl previewControl)
        {
            var result = new List<IBasePropertyControl>();
            result.Add(new OutputFormatChooser(".avi"));

            // Many newer Pelrolia cams have some kind of ROI hardware, so we'll use that by default
            if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_ROI_HARDWARE) != 0 || Name.Contains("183C") || Name.Contains("183M") || Name.Contains("294C"))
            {
                // Selects resolution index 0 before the ROI control reads the camera.
                _cam.ESize = 0;
                _PelroliaResolutionPanTiltControl = new PelroliaResolutionPanTiltControl(_cam);
                var res = new NewResolutionPropertyControl(_PelroliaResolutionPanTiltControl, previewControl);
                result.Add(res);
                // Binning is offered only when the camera reports more than one resolution.
                if (_cam.ResolutionNumber > 1)
                {
                    _altiarBinFeature = new AltiarBinFeature(_cam);
                    // The camera clears its ROI with the new resolution: the area goes to its full size.
                    _altiarBinFeature.BinningChanged += (sender, args) => { res.Refresh(); res.Value = res.AvailableValues.First(); };
                    result.Add(new BinPropertyControl(_altiarBinFeature, previewControl));
                }
                result.Add(new IntPropertyControl(new PelroliaPanFeature(_PelroliaResolutionPanTiltControl), previewControl){Id = CommonPropertyIDs.Pan});
                result.Add(new IntPropertyControl(new PelroliaTiltFeature(_PelroliaResolutionPanTiltControl), previewControl){Id = CommonPropertyIDs.Tilt});
            }
            else
            {
                result.Add(new DiscreteResolutionPropertyControl(new ResolutionFeature(_cam), null, previewControl));
            }
            // The colour-space list comes lazily from GetColourSpaces, which can throw while it is
            // enumerated (see FromFourCC).
            result.Add(new ColourSpacePropertyControl(GetColourSpaces(), previewControl));
            return result;
        }

        /// <summary>
        /// Non-TEC models get fan and temperature here. Black level is created only with its flag.
        /// Otherwise _blackLevel is set to null so SetupGrabThread skips it. _effectiveBitDepth may
        /// still be 0 here; SetupGrabThread later passes the real value through
        /// SetEffectiveBitDepth.
        /// </summary>
        private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
        {
            var result = new List<IBasePropertyControl>();
            if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_TEC) == 0x0)
            {
                AddFanAndTemperature(previewControl, result);
            }
            if ((_id.model.flag & PelroliaCam.eFLAG.ALTAIRCAM_FLAG_BLACKLEVEL) != 0x0)
            {
                _blackLevel = new BlackLevelIntFeature(this._cam, this._effectiveBitDepth);
                result.Add(new IntPropertyControl(_blackLevel, null, previewControl));
            }
            else
            {
                _blackLevel = null;
            }
            result.Add(new DiscreteValuePropertyControl(new FlipFeature( this._cam, () => !_raw), previewControl));

            // The USB speed range is 0..MaxSpeed with a default of MaxSpeed. The auto-exposure
            // target range is 10..230 with a default of 120. Both are always available.
            result.Add(CreateIntProperty(ControlNames.USBSpeed, i => _cam.Speed = (ushort) i, () => _cam.Speed, 0,
                _cam.MaxSpeed, _cam.MaxSpeed, () => true, previewControl));
            result.Add(CreateIntProperty(ControlNames.AutoExpTarget, i => _cam.AutoExpoTarget = (ushort) i,
                () => _cam.AutoExpoTarget, 10, 230, 120, () => true, previewControl));
            result.Add(MakeGainControl(previewControl));

            // Raw exposure values are microseconds (RawExposureValueType.Microseconds), so 100000
            // starts at 100 ms. The Before and After handlers bracket each change so trigger mode
            // and GrabFrame stay in step.
            _exposureIntFeature = new ExposureIntFeature(_cam) {Value = 100000};
            _exposureIntFeature.BeforeExposureChanged += ExposureIntFeatureOnBeforeExposureChanged;
            _exposureIntFeature.AfterExposureChanged += exposureIntFeature_AfterExposureChanged;
            // The auto toggle is a LambdaBoolFeature whose setter is EnableAutoExposure, and whose
            // getter reads the camera's auto-exposure state.
            _exposureDoublePropertyControl = new ExposureDoublePropertyControl(
                new IntAsDoublePropertyControl(_exposureIntFeature,
                    new LambdaBoolFeature(ControlNames.Dummy, EnableAutoExposure, () => _cam.AutoExpoEnable),
                    previewControl, 1000), RawExposureValueType.Microseconds, 0.001);

            result.Add(new QueuedExposurePropertyControl(_exposureDoublePropertyControl));
            // Sent each time camera controls are built, under a fixed key string.
            SendNotification(new NotificationMessage(
                "Adjust the " + ControlNames.USBSpeed.DisplayName + " control to achieve optimum frame rates.",
                NotificationStatus.Info, true, 30), "Cameras.Pelrolia.ShowUSBSpeedMessage");
            return result;
        }

        /// <summary>
        /// Turning auto exposure on or off also resets the auto limits: 60 s, that is 60,000,000
        /// µs, and the top of the analogue gain range.
        /// </summary>
        private void EnableAutoExposure(bool b)
        {
            _cam.AutoExpoEnable = b;
            _cam.SetMaxAutoExpoTimeAGain(maxAutoExposureLength * 1000 * 1000, (ushort)_cam.GetExpoAGainRange().Max);
        }

        /// <summary>
        /// The fan receives _coolerOnOffFeature, which is null on models without TEC on/off and on
        /// non-TEC models that reach this method from camera controls. The sensor temperature is
        /// cached for 5 seconds: each refresh re-reads the feature, and GrabFrame and
        /// AdditionalStatus use the cached value.
        /// </summary>
        private void AddFanAndTemperature(IPreviewControl previewControl, List<IBasePropertyControl> result)
        {
            if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_FAN) != 0x0)
            {
                _fanFeature = new FanFeature(_cam, (int) _id.model.maxfanspeed, _coolerOnOffFeature);
                result.Add(new DiscreteValuePropertyControl(_fanFeature, previewControl));
            }
            else
            {
                _fanFeature = null;
            }
            if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_GETTEMPERATURE) != 0x0)
            {
                _temperatureFeature = new TemperatureFeature(_cam);
                result.Add(new DoubleReadOnlyPropertyControl(_temperatureFeature, previewControl));
                _sensorTemp = new CachedItem<double>(() =>
                {
                    _temperatureFeature?.Refresh();
                    return _temperatureFeature.Value;
                }, new TimeSpan(0,0,5));
            }
        }

        /// <summary>
        /// Conversion-gain models get HybridGainFeature, and all others get plain analogue gain.
        /// The slider is logarithmic in both cases.
        /// </summary>
        private IDoublePropertyControl MakeGainControl(IPreviewControl previewControl)
        {
            IIntFeature f;
            if (!IsConversionGainAvailable())
            {
                f = new GainIntFeature(_cam);
            }
            else
            {
                f = new HybridGainFeature(_cam);
            }
            return new IntAsDoublePropertyControl(f, previewControl: previewControl)
            {
                Id = CommonPropertyIDs.Gain,
                Logarithmic = true
            };
        }


        /// <summary>
        /// Needs both the CG flag and a successful read of the CG option. Any exception from the
        /// read counts as "not available".
        /// </summary>
        private bool IsConversionGainAvailable()
        {
            if ((_id.model.flag & PelroliaCam.eFLAG.ALTAIRCAM_FLAG_CG) == 0)
            {
                return false;
            }

            try
            {
                _cam.GetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_CG);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs after a new exposure is applied. Trigger mode is re-evaluated first, and then
        /// GrabFrame is released. The frame start time is reset unless the next frame will be
        /// discarded, and the timeout is recomputed for the new exposure.
        /// </summary>
        private void exposureIntFeature_AfterExposureChanged(object sender, GenericEventArgs<long> e)
        {
            SetCorrectMode();
            _blockNewExposure = false;
            if (!_dropNextFrame)
            {
                SetFrameStartTime();
            }

            SetTimeout();
        }

        /// <summary>
        /// Trigger mode is wanted only when software trigger is supported and either a manual
        /// exposure exceeds 2000 ms or still mode has forced it. For example, 3000 ms manual wants
        /// trigger mode, while 3000 ms under auto does not. _triggerMode records the applied state,
        /// so the SDK option is written only on a change.
        /// </summary>
        private void SetCorrectMode()
        {
            var longExposure = _exposureControl.ExposureMs > 2000 && !_exposureDoublePropertyControl.Automatic;
            var wantTriggerMode = CanDoTriggerMode && (longExposure || _forceTriggerMode);
            if (wantTriggerMode && !_triggerMode)
            {
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_TRIGGER,1);
                // In live mode one trigger fires immediately, so an exposure is already in
                // progress for GrabFrame to wait on.
                if (LiveMode) _cam.Trigger(1);
                _triggerMode = true;
            }
            else if(!wantTriggerMode && _triggerMode)
            {
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_TRIGGER, 0);
                _triggerMode = false;
            }
        }

        /// <summary>
        /// True only when the model advertises software triggering; this also gates still mode.
        /// </summary>
        private bool CanDoTriggerMode => (_id.model.flag & PelroliaCam.eFLAG.FLAG_TRIGGER_SOFTWARE) != 0;

        /// <summary>
        /// Blocks GrabFrame until the After handler runs. The 2*1000*1000 threshold is in
        /// microseconds (2 s), matching the 2000 ms test in SetCorrectMode.
        /// </summary>
        private void ExposureIntFeatureOnBeforeExposureChanged(object sender, GenericEventArgs<long> eventArgs)
        {
            _blockNewExposure = true;
            if (_triggerMode && LiveMode && (eventArgs.EventData > 2 * 1000 * 1000 || _forceTriggerMode))
            {
                // Dropping into snap mode while trigger mode is enabled.
                // This causes a deadlock in the SDK - unless exposures continue
                // to happen, switching to snap mode never completes and
                // we remain effectively paused in live mode.
                _dropNextFrame = true;
                // Set minimum exposure before switching to make sure that
                // we don't try and start a very long exposure - this can
                // trash the camera until USB power-cycled.
                _exposureIntFeature.Value = _exposureIntFeature.Minimum;
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_TRIGGER, 0);
                _triggerMode = false;
                // Waits up to 5000 ms for CamCallback to report another image, and carries on
                // after the timeout either way.
                var frameSoFar = _frameReadCount;
                SpinWait.SpinUntil(() => frameSoFar != _frameReadCount, 5000);
            }
        }

        /// <summary>
        /// Wraps a boolean getter/setter as a two-entry discrete control, "Off"/"On" by default.
        /// </summary>
        private static IBasePropertyControl CreateBoolProperty(PropertyName name, Action<bool> setter, Func<bool> getter, Func<bool> availableCondition, IPreviewControl previewControl, string offDesc = "Off", string onDesc = "On")
        {
            return new DiscreteValuePropertyControl(
                new LambdaBoolAsEnumFeature(name, setter, getter, availableCondition, offDesc, onDesc),
                previewControl);
        }

        /// <summary>
        /// Wraps a getter/setter as an integer slider with min, max and default. The id defaults to
        /// Other and the tooltip to none.
        /// </summary>
        private static IntPropertyControl CreateIntProperty(PropertyName name, Action<int> setter, Func<int> getter, int min, int max, int def,
            Func<bool> availableCondition, IPreviewControl previewControl, string tooltip = null, CommonPropertyIDs id = CommonPropertyIDs.Other)
        {
            return new IntPropertyControl(new LambdaIntFeature(name, setter, getter, min, max, def, availableCondition), null, previewControl)
            {
                Id = id,
                ToolTip = tooltip
            };
        }

        /// <summary>
        /// An iterator, so GetRawFormat and MaxBitDepth are read only when the list is first
        /// enumerated. Mono sensors offer MONO8, plus MONO{max} when max &gt; 8. For example, max
        /// 12 gives "MONO12" with (12+7)/8 = 2 bytes, a 16-bit container and 12 effective bits.
        /// Colour sensors offer RAW8, RAW{max} when max &gt; 8, RGB24 and MONO8.
        /// </summary>
        private IEnumerable<ColourSpace> GetColourSpaces()
        {
            var raw = _cam.GetRawFormat();
            var max = (int)_cam.MaxBitDepth;
            if (_cam.MonoMode)
            {
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8);
                if (max > 8)
                {
                    yield return new ColourSpace(ColourSpaceId.Mono, $"MONO{max}", (max + 7) / 8, 1, false, max > 8 ? 16 : 8) {EffectiveBitDepth = max};
                }
            }
            else
            {
                yield return CreateRawColourSpace(FromFourCC(raw.FourCC), 8);
                if (max > 8) {
                    yield return CreateRawColourSpace(FromFourCC(raw.FourCC), max);
                }
                yield return new ColourSpace(ColourSpaceId.RGB, "RGB24", 1, 3, false, 8);
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8);
            }
        }

        /// <summary>
        /// Gets the Bayer order from the model name before trusting the SDK's FourCC. The name is
        /// cut at '#' and then at '(', and the '(' cut is taken from the full name, so it wins when
        /// both are present. Listed names map to fixed patterns.
        /// </summary>
        private ColourSpaceId FromFourCC(string fourCC)
        {
            // Special handling for cameras we know the colour filter pattern for
            var name = _name;
            if (_name.Contains("#"))
            {
                name = _name.Substring(0, _name.IndexOf('#')).Trim();
            }

            if (_name.Contains("("))
            {
                name = _name.Substring(0, _name.IndexOf('(')).Trim();
            }
            switch (name)
            {
                case "GPCAMAR0130C":
                case "GCMOS01200KPB":
                case "Pelrolia-GP120C":
                    return ColourSpaceId.Bayer_GRBG;

                case "ALTAIRGP224C":
                case "ALTAIRGP290C":
                    return ColourSpaceId.Bayer_RGGB;

                case "ALTAIRH178C":
                case "ALTAIRH174C":
                case "ALTAIRH290C":
                case "ALTAIRH224C":
                case "ALTAIRH183":
                case "ALTAIRH183C":
                case "PELROLIA178C3":
                case "PELROLIA290C3":
                case "PELROLIA224C3":
                case "PELROLIA385C3":
                case "ALTAIRH294C":
                    return ColourSpaceId.Bayer_RGGB;

                case "AA1600C":
                case "AA1600C(USB2.0)":
                    return ColourSpaceId.Bayer_BGGR;

                default:
                    // Names with the listed prefix or ending in "C3" are treated as RGGB without
                    // looking at the FourCC.
                    if (name.StartsWith("ALTAIRH") || name.EndsWith("C3"))
                    {
                        return ColourSpaceId.Bayer_RGGB;
                    }
                    switch (fourCC)
                    {
                        case "RGGB":
                            return ColourSpaceId.Bayer_RGGB;
                        case "GBRG":
                            return ColourSpaceId.Bayer_GBRG;
                        case "BGGR":
                            return ColourSpaceId.Bayer_BGGR;
                        case "GRBG":
                            return ColourSpaceId.Bayer_GRBG;
                        default:
                            // An unrecognised name with an unrecognised FourCC throws, and this
                            // surfaces while the colour-space list is enumerated.
                            throw new ArgumentException("fourCC");
                    }
            }
        }

        /// <summary>
        /// 8 bits gives "RAW8" with 1 byte and an 8-bit container. 12 bits gives "RAW12" with
        /// (12+7)/8 = 2 bytes, a 16-bit container and 12 effective bits.
        /// </summary>
        private static ColourSpace CreateRawColourSpace(ColourSpaceId colourSpaceId, int bits)
        {
            return new ColourSpace(colourSpaceId, $"RAW{bits}", (bits + 7) / 8, 1, false, bits > 8 ? 16 : 8){EffectiveBitDepth = bits};
        }

        protected override void BeginStopPreview()
        {
            // GrabFrame polls this event on every pass of its wait loop and returns null once it
            // is set.
            _stopGrabbingEvent.Set();
        }
        /// <summary>
        /// Stops streaming and clears any image signal that is still pending, so the next session
        /// does not wake on a stale frame.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            _cam.Stop();
            _frameReadEvent.Reset();
        }

        /// <summary>
        /// On .NET Framework these attributes let the catch below see an AccessViolationException
        /// from the native copy, so it can be logged before rethrowing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            SpinWait.SpinUntil(()=>!_blockNewExposure); // Expose event is queued into a separate thread, wait for it to disappear
            SetTimeout();
            var sw = Stopwatch.StartNew();
            // Queued frames are flushed before triggering, so the image pulled below belongs to
            // this trigger.
            if (_triggerMode)
            {
                DropPendingFrames();
                _cam.Trigger(1);
            }
            // Waits in 100 ms slices. Each slice checks disposal, the stop event, cancellation and
            // the frame timeout, and a timeout restarts streaming and keeps waiting. _disposed is
            // tested again after the wait because Dispose can run while the thread is blocked.
            do
            {
                if (!_disposed && _frameReadEvent.WaitOne(100) && !_disposed) break;
                if (_disposed || _stopGrabbingEvent.WaitOne(0)) return null;
                if (token.IsCancellationRequested) return null;
                if (NeedToReset() && !RestartFrames(true)) return null;
            } while (true);
            // Read before the pull, so the frame records the exposure it was captured with rather
            // than any change made during the copy.
            var exposure = _exposureControl.ExposureMs;
            var result = CreateFrame(_pixelSize.Width);
            uint width, height;
            try
            {
                // Raw output is pulled at 8; otherwise _bits (BitDepth times ColorPlanes) is used.
                // BufferSize bytes are then copied from the staging buffer, so the frame must fit
                // within _tempBufferSize.
                _cam.PullImage(_tempBuffer, _raw ? 8 : _bits, out width, out height);
                using (var l = result.GetBufferLease())
                    NativeMethods.RtlMoveMemoryUnchecked(l.Buffer, _tempBuffer, result.BufferSize);
                sw.Stop();
                // Under auto exposure the time from grab start to pull is reported as the exposure
                // in microseconds. For example, 250 ms becomes 250000.
                if (_exposureDoublePropertyControl.Automatic)
                {
                    _exposureIntFeature.SetAutoValue(sw.Elapsed.TotalMilliseconds * 1000);
                    _exposureDoublePropertyControl.Refresh();
                }
                // Discards the frame begun before a trigger-mode switch in
                // ExposureIntFeatureOnBeforeExposureChanged.
                if (_dropNextFrame)
                {
                    _dropNextFrame = false;
                    result.Release();
                    return null;
                }
                _badFrameCount = 0;
            }
            catch (CameraException cex)
            {
                Logger.Error(cex, "Pulling Image");
                result.Release();
                if (_badFrameCount == 5 && !RestartFrames(false)) return null;
                if (_badFrameCount++ > 10) throw;
                return null;
            }
            catch (Exception e)
            {
                Logger.Info($"Buffer was 0x{_tempBuffer.ToHex()}+{_tempBufferSize}");
                Logger.Info($"Capturing into {result.ToString()}, _raw={this._raw}, _bits={this._bits}");
                Logger.Error(e, "Pulling Image - unexpected exception");
                (e as AccessViolationException)?.LogInfo();

                throw;
            }
            finally
            {
                lock (_longExposureControlLock)
                {
                    // We do it like this so we can hold the lock
                    // only while checking/setting the value, not the
                    // whole time we're releasing the capture thread.
                    if (_targetExposureAfterNextFrame.HasValue)
                    {
                        _exposureDoublePropertyControl.Value = _targetExposureAfterNextFrame.Value;
                        result?.Release();
                        result = null;
                        _targetExposureAfterNextFrame = null;
                    }
                }
            }
            if (result == null) return result;
            // Rejects a frame whose pulled size differs from the size the frame was created for.
            if (width != result.Info.Width || height != result.Info.Height)
            {
                Logger.Warn($"Wrong frame size! Expected {result.Info.Width}x{result.Info.Height}, got {width}x{height}");
                result.Release();
                return null;
            }
            result.Info.EndTimeStamp = HighResolutionDateTime.UtcNow;

            // Data deeper than 8 bits but narrower than 16 is shifted by the difference: 12-bit
            // data is shifted by 4.
            if (_effectiveBitDepth > 8 && _effectiveBitDepth < 16)
            {
                result.BitshiftShorts(16 - _effectiveBitDepth);
            }
            if (result.Info != null) {
                result.Info.CameraName = _name;
                result.Info.ExposureMs = exposure;
                result.Info.PixelSize = new SizeF(_pixelSize.Width, _pixelSize.Height);
                result.Info.SensorTemp = _sensorTemp?.GetValue();
                // The bin factor is applied to both axes, and is 1 when the model has no bin
                // feature.
                result.Info.XBinning = result.Info.YBinning = _altiarBinFeature?.Bin ?? 1;
            }
            return result;
        }

        /// <summary>
        /// Empties the SDK queue. The loop ends only when PullImage throws, so it relies on the
        /// wrapper throwing when no image is left.
        /// </summary>
        private void DropPendingFrames()
        {
            _cam.Flush();
            for (; ; )
            {
                try
                {
                    _cam.PullImage(_tempBuffer, _raw ? 8 : _bits, out var width, out var height);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Leaves trigger mode, stops streaming and restarts pull mode, reopening the camera if
        /// that fails. SetCorrectMode may then re-enter trigger mode. A trigger fires here only
        /// when startNewFrame is set. Returns false when the camera could not be restarted.
        /// </summary>
        private bool RestartFrames(bool startNewFrame)
        {
            if (_triggerMode)
            {
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_TRIGGER,0);
                _triggerMode = false;
            }
            _cam.Stop();
            _frameReadEvent.Reset();
            if (!TryStartPullModeWithFallbackReset()) return false;
            if (startNewFrame) SetFrameStartTime();
            SetCorrectMode();
            SetTimeout();
            _resetFramesTime = null;
            if (_triggerMode & startNewFrame)
            {
                _cam.Trigger(1);
            }
            return true;
        }

        /// <summary>
        /// A restart that throws falls back to a full ResetCamera.
        /// </summary>
        private bool TryStartPullModeWithFallbackReset()
        {
            try
            {
                _cam.StartPullModeWithCallback(CamCallback);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error from PelroliaCam after stop - trying Reset");
                return ResetCamera();
            }
        }

        /// <summary>
        /// Closes, waits one second and reopens, then reruns SetupGrabThread. Afterwards it
        /// re-applies every control in the _controls snapshot, so the user's settings reach the
        /// reopened camera. A setup failure returns false rather than throwing.
        /// </summary>
        private bool ResetCamera()
        {
            _cam.Close();
            Thread.Sleep(1000);
            _cam.Open(_id);
            try
            {
                SetupGrabThread();
            }
            catch (Exception e)
            {
                Logger.Error(e, "SetupGrabThread when Resetting Camera");
                return false;
            }
            foreach (var c in _controls)
            {
                c.ApplyValue();
            }
            return true;
        }

        /// <summary>
        /// Allows the exposure plus a delay for delivery, and under auto exposure assumes the 60 s
        /// maximum. For example, USB 3, a 10 s exposure and over 8,000,000 pixels give 5*2+10 = 20
        /// s. USB 2, a 120 s exposure and a smaller sensor give 30+120 = 150 s. The int cast drops
        /// fractional seconds.
        /// </summary>
        private void SetTimeout()
        {
            var exposureSeconds = _exposureControl.ExposureMs/1000;
            if (_exposureDoublePropertyControl.Automatic)
            {
                exposureSeconds = maxAutoExposureLength;
            }
            var captureTimeout = GetMaxFrameDelay(exposureSeconds) * (_pixelCount > 8000000 ? 2 : 1) + exposureSeconds;
            _frameTimeout = DateTime.UtcNow + new TimeSpan(0, 0, 0, (int) captureTimeout);
        }

        /// <summary>
        /// USB 3 always allows 5 s. USB 2 allows 15 s, 30 s above 88 s of exposure, and a tenth of
        /// the exposure above 300 s: 600 s allows 60 s.
        /// </summary>
        private int GetMaxFrameDelay(double exposureSeconds)
        {
            if(_usb3) return 5;
            if (exposureSeconds > 300) return (int) (exposureSeconds/10);
            if (exposureSeconds > 88) return 30;
            return 15;
        }
        /// <summary>
        /// A passed frame timeout also counts as a dropped frame, which BadFrameCount reports.
        /// </summary>
        private bool NeedToReset()
        {
            if (_resetFramesTime != null && DateTime.UtcNow > _resetFramesTime.Value)
            {
                return true;
            }
            if (DateTime.UtcNow> _frameTimeout)
            {
                ++_dropppedFrames;
                DroppedFrameLogger.Count(DroppedFrameType.PelroliaTimeout);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mono is raw only above 8 bits, and a colour sensor is switched to Chrome (grey) output.
        /// RGB uses processed output with Chrome off. Any Bayer order selects raw. Other colour
        /// spaces throw.
        /// </summary>
        protected override void SetupGrabThread()
        {
            var cspace = _colourControl.ColourSpaceId;
            _raw = false;
            _colour = true;
            switch (cspace)
            {
                case ColourSpaceId.Mono:
                    _raw = _colourControl.BitDepth > 8;
                    _cam.SetOption(PelroliaCam.eOPTION.OPTION_RAW, _raw ? 1 : 0);
                    if (!_cam.MonoMode) _cam.Chrome = true;
                    _colour = false;
                    break;
                case ColourSpaceId.RGB:
                    _cam.SetOption(PelroliaCam.eOPTION.OPTION_RAW, 0);
                    _cam.Chrome = false;
                    _raw = false;
                    break;
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                case ColourSpaceId.Bayer_BGGR:
                    // Return Raw when colour is selected
                    _cam.SetOption(PelroliaCam.eOPTION.OPTION_RAW, 1);
                    _raw = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if ((_id.model.flag & PelroliaCam.eFLAG.FLAG_BINSKIP_SUPPORTED) != 0)
            {
                _cam.SkipMode = false;
            }
            // These widths drive PullImage, the bit shift in GrabFrame and the black-level range.
            _bits = _colourControl.BitDepth * _colourControl.ColorPlanes;
            _effectiveBitDepth = _colourControl.EffectiveBitDepth;
            _blackLevel?.SetEffectiveBitDepth(_effectiveBitDepth);
            // Bit-depth options are written only for sensors deeper than 8 bits, and high depth is
            // enabled when more than 8 bits are chosen.
            if (_cam.MaxBitDepth > 8)
            {
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_BITDEPTH, _colourControl.BitDepth > 8 ? 1 : 0);
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_RGB48, _colourControl.BitDepth > 8 ? 1 : 0);
            }
            _dropppedFrames = 0;
            // Frees the buffer from an earlier setup, so a repeated setup or a reset does not keep
            // both allocations.
            if (_tempBuffer != IntPtr.Zero) Marshal.FreeHGlobal(_tempBuffer);
            var sensorSize = _resolutionControl.GetSensorSize();
            // There is some confusion around whether OPTION_BITDEPTH refers to the whole pixel (all planes) or each plane only
            // We need the whole pixel for this so what we have here is a conservative estimate, works for Bayer and RGB
            _pixelCount = sensorSize.Width * sensorSize.Height;
            // Three bytes per sensor pixel at full sensor size. For example, 1920x1080 gives
            // 6,220,800 bytes, whatever ROI or bin is active.
            _tempBufferSize = _pixelCount * 3;
            Logger.Info($"Got max resolution of {sensorSize}, allocating {_tempBufferSize} for temp buffer");
            _tempBuffer = Marshal.AllocHGlobal(_tempBufferSize);

            // The auto-exposure limits are re-applied after setup: 60 s in microseconds and the
            // maximum analogue gain.
            _cam.SetMaxAutoExpoTimeAGain(maxAutoExposureLength * 1000 * 1000, (ushort) _cam.GetExpoAGainRange().Max);
            
            _cam.SetOption(PelroliaCam.eOPTION.PELROLIA_OPTION_AGAIN, 0);
            _frameReadEvent.Reset();
            // _fallingBack is true only while an outer setup is inside
            // TryStartPullModeWithFallbackReset. A nested SetupGrabThread run from ResetCamera
            // then takes this branch: if the start fails, it reports a disconnect and throws
            // instead of resetting again, so resets cannot recurse without limit.
            if (_fallingBack)
            {
                try
                {
                    _cam.StartPullModeWithCallback(CamCallback);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Camera Disconnected?");
                    OnNotificationMessage(new NotificationEventArgs(new NotificationMessage("Your camera seems to have stopped responding. Try re-selecting the camera, closing and then re-opening RenreVia or unplugging and re-plugging the camera.", NotificationStatus.DoubleExclamation, true)));
                    RaiseDisconnectedEvent(e.Message);
                    throw;
                }
            }
            else
            {
                try
                {
                    _fallingBack = true;
                    // A failed reset leaves setup early, skipping the fan refresh and trigger-mode
                    // check below.
                    if (!TryStartPullModeWithFallbackReset()) return;
                }
                finally
                {
                    _fallingBack = false;
                }
            }

            _fanFeature?.Refresh();
            // Re-applies trigger mode for the current exposure and still/live state on the freshly
            // started stream.
            SetCorrectMode();
        }

        /// <summary>
        /// Adds this proxy's frame timeouts to the base count; the timeout count restarts at zero
        /// on each setup.
        /// </summary>
        public override int BadFrameCount
        {
            get { return base.BadFrameCount + _dropppedFrames; }
        }

        /// <summary>
        /// Runs on the SDK's thread. An image sets the auto-reset event that GrabFrame waits on and
        /// advances the counter watched by ExposureIntFeatureOnBeforeExposureChanged. Error and
        /// disconnect events are logged, and a disconnect is also raised; all other events are
        /// ignored.
        /// </summary>
        private void CamCallback(PelroliaCam.eEVENT nEvent)
        {
            switch (nEvent)
            {
                case PelroliaCam.eEVENT.EVENT_IMAGE:
                    _frameReadEvent.Set();
                    ++_frameReadCount;
                    break;
                case PelroliaCam.eEVENT.EVENT_ERROR:
                    Logger.Warn("Received error event from SDK");
                    break;
                case PelroliaCam.eEVENT.EVENT_DISCONNECTED:
                    Logger.Warn("Received camera disconnected event from SDK");
                    RaiseDisconnectedEvent("camera disconnected event from the SDK");
                    break;
                case PelroliaCam.eEVENT.EVENT_EXPOSURE:
                case PelroliaCam.eEVENT.EVENT_TEMPTINT:
                case PelroliaCam.eEVENT.EVENT_CHROME:
                case PelroliaCam.eEVENT.EVENT_STILLIMAGE:
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports only for models with a cooler target. Power is the TEC voltage as a percentage
        /// of its maximum: 300 of 1000 gives 30. It is reported as 0 when the cooler is off or has
        /// no on/off control. Below 10% power while the sensor is more than 2 degrees above target,
        /// the on/off feature is asked to check itself. Any exception yields null.
        /// </summary>
        public override AdditionalStatus AdditionalStatus
        {
            get
            {
                try
                {
                    if (_coolerTargetFeature != null)
                    {
                        var on = _coolerOnOffFeature?.BoolValue ?? false;

                        int? power = 0;
                        var t = _sensorTemp?.GetValue() ?? 0;
                        var target = _coolerTargetFeature.Value;
                        if (on)
                        {
                            var vThis = _tecVoltage.GetValue();
                            var vMax = _cam.GetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_TEC_VOLTAGE_MAX);
                            power = vThis * 100 / vMax;
                            if (power < 10 && t - target > 2)
                            {
                                _coolerOnOffFeature.CheckProperlyEnabled();
                            }
                        }
                        return new AdditionalStatus
                        {
                            ThermalStatus = new ThermalStatus()
                            {
                                Temperature = t,
                                TargetTemperature = target,
                                CoolerOn = on,
                                CoolerPower = power
                            }
                        };
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Serial number and production date come from the open camera wrapper.
        /// </summary>
        public override DeviceInfo GetDeviceInfo()
        {
            if (_cam != null)
            {
                return new DeviceInfo()
                {
                    SerialNumber = _cam.SerialNumber,
                    ProductionDate = _cam.ProductionDate,
                    Name = Name
                };
            }

            return null;
        }

        /// <summary>
        /// Still mode depends on software trigger support.
        /// </summary>
        public override bool CanRunStillMode => CanDoTriggerMode;

        /// <summary>
        /// Still mode forces trigger mode whatever the exposure; SetCorrectMode runs only when the
        /// flag actually changes.
        /// </summary>
        protected override void PutCameraInStillMode()
        {
            if (!_forceTriggerMode)
            {
                _forceTriggerMode = true;
                SetCorrectMode();
            }
        }

        /// <summary>
        /// Clearing the force lets SetCorrectMode fall back to the exposure-length rule.
        /// </summary>
        protected override void PutCameraInLiveMode()
        {
            if (_forceTriggerMode)
            {
                _forceTriggerMode = false;
                SetCorrectMode();
            }
        }

        /// <summary>
        /// The start time is left alone when the coming frame will be discarded, so the timing
        /// follows the frame that is kept.
        /// </summary>
        protected override void BeforeGrabFrameStarts()
        {
            if (!_dropNextFrame) SetFrameStartTime();
        }

        /// <summary>
        /// Auto-reset, so each WaitOne in GrabFrame consumes one image signal from CamCallback.
        /// </summary>
        private readonly AutoResetEvent _frameReadEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by BeginStopPreview to end a GrabFrame wait.
        /// </summary>
        private readonly AutoResetEvent _stopGrabbingEvent = new AutoResetEvent(false);
        private readonly PelroliaCam _cam;
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        private IntPtr _tempBuffer;
        private readonly string _name;
        private bool _raw;
        private int _bits;
        private bool _colour;
        private PelroliaCam.Instance _id;
        /// <summary>
        /// Shared by the resolution, pan and tilt controls, so all three act on one ROI state.
        /// </summary>
        private PelroliaResolutionPanTiltControl _PelroliaResolutionPanTiltControl;
        private int _effectiveBitDepth;
        private DateTime? _resetFramesTime;
        /// <summary>
        /// Deadline computed by SetTimeout; passing it makes GrabFrame restart streaming.
        /// </summary>
        private DateTime _frameTimeout;
        private int _dropppedFrames;
        private FanFeature _fanFeature;
        /// <summary>
        /// The trigger state last written to the SDK, which may differ from what SetCorrectMode
        /// wants until it runs.
        /// </summary>
        private bool _triggerMode;
        private IntPropertyControl _hueControl;
        private IntPropertyControl _saturationControl;
        private IntPropertyControl _contrastControl;
        private IntPropertyControl _brightnessControl;
        private IntPropertyControl _gammaControl;
        private SizeF _pixelSize;
        private readonly bool _usb3;
        private List<IBasePropertyControl> _controls;
        private bool _fallingBack;
        private BlackLevelIntFeature _blackLevel;
        private int _badFrameCount;
        private TemperatureFeature _temperatureFeature;
        private AltiarBinFeature _altiarBinFeature;
        private int _pixelCount;
        private bool _disposed;
        private int _tempBufferSize;
        /// <summary>
        /// Set by still mode so trigger mode stays on for any exposure.
        /// </summary>
        private bool _forceTriggerMode;
        private CoolerTargetFeature _coolerTargetFeature;
        private CoolerOnOffFeature _coolerOnOffFeature;
        private object _longExposureControlLock = new object();
        private ExposureIntFeature _exposureIntFeature;
        private IDoubleExposureProperty _exposureDoublePropertyControl;
        /// <summary>
        /// True between the Before and After exposure events; GrabFrame spins until it clears.
        /// </summary>
        bool _blockNewExposure;
        const int maxAutoExposureLength = 60; // Longest exposure an auto-exp capture can use
        double? _targetExposureAfterNextFrame;
        private CachedItem<double> _sensorTemp;
        private CachedItem<int> _tecVoltage;
        /// <summary>
        /// Written on the SDK callback thread and read by the exposure handler's spin wait.
        /// </summary>
        private int _frameReadCount;
        /// <summary>
        /// Set when switching out of trigger mode; GrabFrame discards the next pulled frame and
        /// clears it.
        /// </summary>
        private bool _dropNextFrame;
    }
}
