/*
 * Drives one SX camera through the SDK wrapper. The constructor finds the handle that the device
 * tag names, and GetControlsImpl builds the control groups. GrabFrame then takes one exposure per
 * call and turns the raw 16-bit samples into a frame. ApplyGain reads the gain and black-level
 * controls that GetControlsImpl creates, so the controls must be built before frames are grabbed.
 * Cooler readings come through AdditionalStatus only when a cooler was found while the controls
 * were built. SetupGrabThread resets the dropped-frame counters, and BadFrameCount reports the
 * total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.StarlightXpress.SDK;
using RenreVia.Cameras.User;

namespace RenreVia.Cameras.StarlightXpress
{
    class SXCameraProxy : CameraProxyBase
    {
        private IPreviewControl _previewControl;
        private SXCamera _camera;
        private IntPropertyControl _panControl;
        private IntPropertyControl _tiltControl;
        private IntPropertyControl _blackLevelControl;
        private DoublePropertyControl _gainControl;
        private DoubleReadOnlyPropertyControl _tempControl;
        private DoublePropertyControl _targetTempControl;
        /// <summary>
        /// Set at the start of Dispose and never cleared; once set, AdditionalStatus returns null
        /// without touching the camera.
        /// </summary>
        private bool _disposing;
        /// <summary>
        /// Consecutive TakeImage failures. Any good frame and SetupGrabThread reset it, and the
        /// fourth failure in a row makes GrabFrame rethrow.
        /// </summary>
        private int _droppedInARow;
        /// <summary>
        /// Frames that yielded no data since SetupGrabThread, whether TakeImage threw or returned
        /// null; exposed as BadFrameCount.
        /// </summary>
        private int _droppedFrameCount;

        public SXCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            // The tag holds the model above the low 16 bits and a 1-based occurrence number in
            // them: a tag of 327682 gives model 5 and number 2, the second connected camera of
            // model 5.
            int modelHandle = (int) dtd.DeviceTag;
            int model = modelHandle / 65536;
            int number = modelHandle % 65536;
            int matchesFound = 0;
            // sxOpen fills this array; slots left as IntPtr.Zero are unused and skipped below.
            IntPtr[] camHandles = new IntPtr[20];
            Logger.Info("About to open SXSDK to get to camera");
            SxSDKAccess.sxOpen(camHandles);
            IntPtr hCam = IntPtr.Zero;
            foreach(IntPtr h in camHandles)
            {
                if (h != IntPtr.Zero)
                {
                    Logger.Info(string.Format("Testing handle {0:X}", h.ToInt32()));
                    if (SxSDKAccess.SxGetCameraModel(h) == model)
                    {
                        // matchesFound is incremented before the comparison, so the first camera
                        // of the model matches number 1.
                        matchesFound++;
                        if (matchesFound == number)
                        {
                            Logger.Info(string.Format("Found match with {0:X}", h.ToInt32()));
                            hCam = h;
                            // continue skips the sxClose below, so the chosen handle stays open
                            // for SXCamera while every other opened handle is closed.
                            continue;
                        }
                    }
                    SxSDKAccess.sxClose(h);
                }
            }
            // No handle had both the model and the occurrence number, and all the opened handles
            // have already been closed.
            if (hCam == IntPtr.Zero)
            {
                throw new InvalidOperationException("Could not find camera " + dtd.DeviceName + ", perhaps it has been disconnected or opened by another application?");
            }
            this._camera = new SXCamera(hCam);
        }

        protected override void Dispose(bool disposing)
        {
            // Set before the camera is released so AdditionalStatus stops using it; the
            // null-conditional call and the reset to null let Dispose run a second time without
            // error.
            _disposing = true;
            _camera?.Dispose();
            _camera = null;
            base.Dispose(disposing);
        }

        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            // Stored first because each builder below passes it to the controls it creates.
            _previewControl = previewControl;

            var map = new ControlMap();
            map.Add(CategoryNames.CaptureFormatAndArea, GetVideoControls());
            map.Add(CategoryNames.CameraControls, GetCameraControls());
            // This group is empty unless the camera has a cooler.
            map.Add(CategoryNames.ThermalControls, BuildThermalControls());
            map.Add(CategoryNames.ImageControls, GetImageControls());
            Logger.LogEnd();
            return map;
        }

        private List<IBasePropertyControl> GetImageControls()
        {
            Logger.LogStart();
            var toReturn = new List<IBasePropertyControl>();
            // The black level is applied in software: ApplyGain adds Value - 2000 to every sample,
            // so the default 0 removes 2000 counts and 2000 removes none.
            _blackLevelControl = new IntPropertyControl(
                new IntFeature(ControlNames.BlackLevel)
                {
                    Minimum = 0,
                    Maximum = 2000,
                    Value = 0
                }, null, _previewControl);
            // Gain from 1 to 100, shown on a logarithmic scale, multiplies every sample in
            // ApplyGain.
            _gainControl = new DoublePropertyControl(
                new DoubleFeature(ControlNames.DigitalGain)
                {
                    Minimum = 1, Maximum = 100.0, Value = 1
                }, null, _previewControl) { Logarithmic = true, LogiarthmicFloor = 1 };
            toReturn.Add(_blackLevelControl);
            toReturn.Add(_gainControl);

            Logger.LogEnd();
            return toReturn;
        }

        private List<IBasePropertyControl> BuildThermalControls()
        {
            Logger.LogStart();
            var toReturn = new List<IBasePropertyControl>();
            // Without a cooler, _tempControl stays null, and that is how AdditionalStatus knows to
            // report nothing.
            if (_camera.HasCooler)
            {
                _targetTempControl =
                    new DoublePropertyControl(new TargetTempFeature(_camera), null, _previewControl);
                toReturn.Add(_targetTempControl);
                toReturn.Add(new DiscreteValuePropertyControl(new CoolerOnOffFeature(_camera), _previewControl));

                _tempControl = new DoubleReadOnlyPropertyControl(new CurrentTempFeature(_camera), _previewControl);
                toReturn.Add(_tempControl);
            }

            Logger.LogEnd();
            return toReturn;
        }


        private List<IBasePropertyControl> GetVideoControls()
        {
            Logger.LogStart();
            
            var toReturn = new List<IBasePropertyControl>();
            if (_camera.IsInterlaced())
            {
                var interlaceFeature = new InterlaceFeature(_camera);
                toReturn.Add(new DiscreteValuePropertyControl(interlaceFeature, _previewControl, true));
            }
            var binningControl = new AsymmetricBinPropertyControl(new BinningFeature(_camera), _previewControl);
            // The resolution control gets the binning control so its size follows binning; pan and
            // tilt below take both to work out their ranges.
            var resolutionControl = _camera.CreateResolutionControl(_previewControl, binningControl);
            toReturn.Add(resolutionControl);
            toReturn.Add(binningControl);
            toReturn.Add(new ColourSpacePropertyControl(GetColourSpaces(), _previewControl));
            toReturn.Add(new OutputFormatChooser("fits"));
            
            
            _panControl =new IntPropertyControl(
                new PanFeature(_camera, resolutionControl, binningControl),
                _previewControl) { Id = CommonPropertyIDs.Pan};
            toReturn.Add(_panControl);

            _tiltControl = new IntPropertyControl(
                new TiltFeature(_camera, resolutionControl, binningControl),
                _previewControl) { Id = CommonPropertyIDs.Tilt };
            toReturn.Add(_tiltControl);


            Logger.LogEnd();
            return toReturn;
            
        }

        private List<IBasePropertyControl> GetCameraControls()
        {
            Logger.LogStart();
            var toReturn = new List<IBasePropertyControl>();

            var expControl = new ExposureDoublePropertyControl(
                new IntAsDoublePropertyControl(new ExposureIntFeature(), null, _previewControl, 1),                
                RawExposureValueType.Milliseconds, 1);
            // Starts at 50 ms clamped into the control's range: a range of 1 to 20 gives 20, and a
            // range of 100 to 1000 gives 100.
            expControl.Value = Math.Max(Math.Min(50, expControl.Maximum), expControl.Minimum);
            toReturn.Add(expControl);
            expControl.Changed += DpcOnChanged;
            Logger.LogEnd();
            return toReturn;
        }

        private void DpcOnChanged(object sender, CameraPropertyChangedEventArgs cameraPropertyChangedEventArgs)
        {
            // OldValue is the previous exposure in milliseconds; if it was over 1000, an exposure
            // that may still be running is cancelled rather than left to finish.
            if ((double) cameraPropertyChangedEventArgs.OldValue > 1000)
            {
                _camera.CancelExposure();
            }
        }


        private IEnumerable<ColourSpace> GetColourSpaces()
        {
            // Colour sensors are offered as RGGB Bayer raw data and others as mono; a 16-bit entry
            // comes before the 8-bit one only when the camera's bit depth exceeds 8.
            if (_camera.IsColor)
            {
                if (_camera.BitDepth > 8)
                {
                    yield return new ColourSpace(ColourSpaceId.Bayer_RGGB, 
                        "RAW16", 2, 1, false, 16);
                }
                yield return new ColourSpace(ColourSpaceId.Bayer_RGGB,
                    "RAW8", 1, 1, false, 8);
            } else 
            {
                if (_camera.BitDepth > 8)
                {
                    yield return new ColourSpace(ColourSpaceId.Mono,
                        "MONO16", 2, 1, false, 16);
                }
                yield return new ColourSpace(ColourSpaceId.Mono,
                    "MONO8", 1, 1, false, 8);                
            }
        }

        protected override void BeginStopPreview()
        {
            _camera.CancelExposure();            
        }

        /// <summary>
        /// Nothing to release here: the camera handle lives as long as the proxy and is released in
        /// Dispose.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
        }


        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            
            ushort[] frameData = null;
            try
            {
                Logger.Verbose(VerboseType.General, ()=> "Before TakeImage");
                frameData = _camera.TakeImage((int)_exposureControl.ExposureMs);
                Logger.Verbose(VerboseType.General, ()=> "After TakeImage");
            } catch (Exception e)
            {
                Logger.Warn(e, "Lost frame from SX Camera", null, true);
                // The first three throws in a row fall through with frameData null and are counted
                // as dropped below; a fourth in a row is rethrown to the caller.
                _droppedInARow++;
                if (_droppedInARow > 3)
                {                    
                    Logger.Error("Dropped 3 frames in a row, giving up");
                    throw;
                }
            }

            if (frameData == null)
            {
                Logger.Verbose(VerboseType.General, ()=> "null data from TakeImage");
                _droppedFrameCount++;                
                DroppedFrameLogger.Count(DroppedFrameType.SXNoFrameData);
                // A null return tells the caller that this call produced no frame.
                return null;
            }

            _droppedInARow = 0;
            var toReturn = ApplyGain(frameData);
            toReturn.Info.EndTimeStamp = HighResolutionDateTime.UtcNow;
            toReturn.Info.PixelSize = _camera.PixelSize;
            toReturn.Info.XBinning = _camera.BinX;
            toReturn.Info.YBinning = _camera.BinY;
            // Unless both fields are captured, the reported pixel height is halved while the width
            // is kept, so 8.6 x 8.3 becomes 8.6 x 4.15.
            if (_camera.IsInterlaced() && _camera.InterpolationMode != InterpolationMode.CaptureBothFields)
            {
                toReturn.Info.PixelSize =
                    new System.Drawing.SizeF(toReturn.Info.PixelSize.Value.Width, toReturn.Info.PixelSize.Value.Height/2f);
            }
            Logger.Verbose(VerboseType.General, ()=> "returning frame");
            return toReturn;
        }

        private BufferFrame ApplyGain(ushort[] frameData)
        {
            // The frame from CreateFrame sets the output depth. The 8-bit path builds a new byte
            // array, while the 16-bit path rewrites frameData in place.
            var toReturn = CreateFrame();
            double gain = _gainControl.Value;
            int black = _blackLevelControl.Value - 2000;
            
            if (toReturn.Info.BitDepth == 8)
            {
                // Converting to 8-bit.  If the camera is 16-bit, scale down by 256
                var scaling = _camera.BitDepth == 8 ? 1 : 256;
                var toReturn8 = new byte[frameData.Length];
                for (int i = 0; i < toReturn8.Length; i++)
                {
                    // With a 16-bit camera, black level 0 and gain 2, a sample of 3000 gives (3000
                    // - 2000) * 2 / 256 = 7.8, stored as 7. Results at or below 0 keep the array's
                    // default 0, and anything over 255 is clipped.
                    double v = (frameData[i] + black) * gain / scaling;
                    if (v > 0)
                        toReturn8[i] = (byte)(v > 255 ? 255 : v);
                }
                toReturn.CopyFrom(toReturn8);
            }
            else
            {
                for (int i = 0; i < frameData.Length; i++)
                {
                    // Same offset and gain without scaling: 40000 with black level 0 and gain 2
                    // gives 76000, clipped to 65535.
                    double v = (frameData[i] + black) * gain;
                    if (v < 0)
                        v = 0;
                    frameData[i] = (ushort)((v > 65535) ? 65535 : v);
                }
                toReturn.CopyFrom(frameData);
            }

            return toReturn;
        }

        public override AdditionalStatus AdditionalStatus
        {
            get
            {
                // Null is returned once disposal has begun, when no cooler controls exist, and
                // when reading the camera throws.
                if (_disposing)
                    return null;
                try
                {
                    if (!(_tempControl is null) && _tempControl.Available)
                    {
                        // Re-read from the camera before its value is copied into the status.
                        CameraProxyBase.Refresh(_tempControl);
                        return new AdditionalStatus()
                        {
                            ThermalStatus = new ThermalStatus()
                            {
                                Temperature = _tempControl.Value,
                                TargetTemperature = _targetTempControl.Value,
                                // The camera's cooler is switched on or off, with no power reading.
                                CoolerOn = _camera.CoolerOn,
                                CoolerPower = _camera.CoolerOn ? 100 : 0
                            }
                        };
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error from SX thermal stats");
                }

                return null;
            }
        }

        protected override void SetupGrabThread()
        {
            // Both counters restart with each grab thread, so BadFrameCount covers the current run
            // only.
            _droppedFrameCount = 0;
            _droppedInARow = 0;
        }

        public override int BadFrameCount
        {
            get { return _droppedFrameCount; }
        }
    }
}
