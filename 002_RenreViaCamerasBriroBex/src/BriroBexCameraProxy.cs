/*
 * Wraps one camera device for the capture framework. The constructor opens and initializes the
 * device and starts a FrameSettingsController, GetControlsImpl builds the property controls
 * grouped by category, and the grab-thread overrides drive streaming. SetupGrabThread reopens the
 * device, picks a resolution mode from binning and the requested size, then applies bit depth and
 * frame speed before subscribing to FrameReady. The SDK event stores each frame in a single
 * pending slot. GrabFrame polls that slot, copies the frame into a buffer frame and stamps it with
 * exposure, camera name and sensor temperature.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.BriroBex.SDKWrapper;

namespace RenreVia.Cameras.BriroBex
{
    internal class BriroBexCameraProxy : CameraProxyBase
    {
        /// <summary>
        /// Device wrapper shared with the frame settings controller and the features; Dispose
        /// closes it and sets the field to null.
        /// </summary>
        private MyBriroBexCamera _camera;
        /// <summary>
        /// Single-slot handoff from the FrameReady callback to GrabFrame; a newer frame overwrites
        /// one not yet taken.
        /// </summary>
        private FrameReadyEventArgs _pendingFrame;
        private FrameSettingsController _fsc;
        /// <summary>
        /// Device index passed to every OpenCamera call, including the reopen in SetupGrabThread.
        /// </summary>
        private readonly int _deviceTag;
        /// <summary>
        /// Assigned in GetControlsImpl and read by GetResolutionMode and GrabFrame, so controls
        /// must be built before grabbing starts.
        /// </summary>
        private BinPropertyControl _binning;
        private readonly string _name;
        /// <summary>
        /// Assigned in GetControlsImpl; GrabFrame copies its value into each frame's SensorTemp.
        /// </summary>
        private DoubleReadOnlyPropertyControl _tempControl;

        public BriroBexCameraProxy(DeviceTagData dtd) : base(dtd)
        {
            _camera = new MyBriroBexCamera();
            _deviceTag = (int) dtd.DeviceTag;
            _name = dtd.DeviceName;

            // Need to open before calling model name as oddly this will not be valid until after the call to OpenCamera...
            if (_camera.OpenCamera(_deviceTag) == "DETECTERROR")
            {
                throw new InvalidOperationException("Camera could not be opened");
            }
            // The first initialization uses full resolution; SetupGrabThread initializes again
            // with the mode chosen from binning and size.
            if (!_camera.InitCamera(LorneLor.ENUM_RESOLUTION.ENUM_RESOLUTION_MAX))
            {
                throw new InvalidOperationException("Failed to initialize the camera");
            }
            // The controller reads Hb, Vb, size, pixel clock and line count from the device while
            // it is constructed, so the camera must already be opened and initialized.
            _fsc = new FrameSettingsController(_camera);
        }

        /// <summary>
        /// The controller is disposed first, which joins its monitor thread, so that thread has
        /// stopped before the device is closed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_fsc != null)
            {
                _fsc.Dispose();
                _fsc = null;
            }

            if (_camera != null)
            {
                _camera.CloseCamera();
                _camera.Dispose();
                _camera = null;
            }
            base.Dispose(disposing);
        }


        protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
        {
            var cmap = new ControlMap();

            _binning = new BinPropertyControl(new BinFeature(), previewControl);
            var resCntrl = new BriroBexResolutionControl(_camera, _binning, previewControl);

            TemperatureFeature tempFeature = new TemperatureFeature(_camera);
            _tempControl = new DoubleReadOnlyPropertyControl(tempFeature, previewControl)
            {
                Id = CommonPropertyIDs.Temperature
            };

            // The colour space chosen in this group later decides the data width and frame speed
            // used in SetupGrabThread.
            cmap.Add(CategoryNames.CaptureFormatAndArea, new List<IBasePropertyControl>
            {
                resCntrl.PanControl,
                resCntrl.TiltControl,
                new OutputFormatChooser(".avi"),
                new ColourSpacePropertyControl(GetColourSpaces(), previewControl),
                _binning,
                resCntrl
            });


            // The Hb control shares its auto switch with the controller, which adjusts Hb itself
            // only while auto is on. Exposure goes through the controller so that the line count
            // is recalculated.
            cmap.Add(CategoryNames.CameraControls, new List<IBasePropertyControl>
            {
                _tempControl,
                new IntPropertyControl(_fsc.HbFeature, _fsc.HbAutoSwitch, previewControl)
                {
                    ToolTip = "Lower Hb values can give higher frame rates. Increase if frame rates drop to near zero."
                },
                new IntPropertyControl(_fsc.PixClockFeature, previewControl)
                {
                    ToolTip = "Higher Pixel Clocks may give higher frame rates. Values above 40 may be unreliable on some PCs."
                },
                new IntPropertyControl(new BlackLevelFeature(_camera), null, previewControl),
                new IntPropertyControl(new GainIntFeature(_camera), null, previewControl)
                {
                    Id = CommonPropertyIDs.Gain
                },
                new ExposureDoublePropertyControl(new DoublePropertyControl(new ExposureDoubleFeature(_fsc), null, previewControl), RawExposureValueType.Milliseconds, 1)
            });

            cmap.Add(CategoryNames.ImageControls, new List<IBasePropertyControl>());

            return cmap;
        }

        private IEnumerable<ColourSpace> GetColourSpaces()
        {
            // Holding Shift while the list is built puts the plain 16-bit entry first instead of
            // second.
            var shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;

            // Colour sensors get Bayer RGGB entries and other sensors get mono ones. Entries whose
            // name contains LX select the slowest frame speed in GetFrameSpeed.
            if (_camera.HasColorSensor())
            {
                if (shift)
                {
                    yield return new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW16", 2, 1, false, 16);
                }
                yield return new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW8", 1, 1, false, 8);
                if (!shift)
                {
                    yield return new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW16 ", 2, 1, false, 16);
                }
                yield return new ColourSpace(ColourSpaceId.Bayer_RGGB, "RAW16 (LX)", 2, 1, false, 16);
            }
            else
            {
                if (shift)
                {
                    yield return new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16);
                }
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8);
                if (!shift)
                {
                    yield return new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false, 16);
                }
                yield return new ColourSpace(ColourSpaceId.Mono, "MONO16 (LX)", 2, 1, false, 16);
            }
        }

        /// <summary>
        /// Sizes are read before the device is reopened, and the reopen must come before InitCamera
        /// and OpenVideo.
        /// </summary>
        protected override void SetupGrabThread()
        {
            var resolutionSize = _resolutionControl.GetSize();
            var sensorSize = _resolutionControl.GetSensorSize();

            // There is a rarely seen bug in Windows' handling of the communications with this camera.
            // If we call OpenCamera then InitCamera (with the default 1.0 binning resolution)
            // and then start grabbing needed parameters/frame then we get the above bug. 
            // Actually closing the camera handle and then re-opening it here avoids this issue. :?!?
            _camera.CloseCamera();
            _camera.OpenCamera(_deviceTag);
            
            // For example, 2x2 binning always gives ENUM_RESOLUTION_2, while 1x1 with a request
            // smaller than the sensor gives ROI, so SetROI is called from origin 0,0 before
            // InitCamera.
            var resolution = GetResolutionMode(resolutionSize, sensorSize);
            if (resolution == LorneLor.ENUM_RESOLUTION.ENUM_RESOLUTION_ROI)
            {
                _camera.SetROI(0, 0, resolutionSize.Width, resolutionSize.Height);
            }

            // The camera seems to be in a temporary "1x1 binned" at this point from the earlier default init... so try to reset it in 2x2 binned mode for ROI operator..
            if (!_camera.InitCamera(resolution))
            {
                throw new InvalidOperationException("Failed to initialize the camera");
            }
            // Need to do this AFTER setting the resolution, otherwise there is no effect...
            var bits = _colourControl.BitDepth;
            
            _camera.OpenVideo();

            // A 16-bit colour space selects the 12-bit data width; any other bit depth selects
            // 8-bit.
            _camera.SetDataWide(bits == 16 ? LorneLor.ENUM_DATA_WIDTH.ENUM_DATA_WIDTH_12 : LorneLor.ENUM_DATA_WIDTH.ENUM_DATA_WIDTH_8);
            // Frame speed must be set before _fsc.SetValues, because that call reads it from the
            // device to scale exposure into lines.
            _camera.SetFrameSpeed(GetFrameSpeed());
            _fsc.SetValues();
            // defaults are sensible separate controls can set overrides
            _camera.SetBlackLevel(0);
            _camera.SetAnalogGain(512);
            
            // Drops any frame left over from an earlier run before subscribing again.
            _pendingFrame = null;
            _camera.FrameReady += FrameReady;
        }

        /// <summary>
        /// Returns DIV_1 for 8-bit, DIV_10 for 16-bit entries containing LX, and DIV_2 for other
        /// 16-bit entries. FrameSettings divides exposure time by 1, 10 or 2 accordingly.
        /// </summary>
        private LorneLor.ENUM_FRAME_SPEED GetFrameSpeed()
        {
            if (_colourControl.BitDepth == 8)
            {
                // DIV_1 or DIV_2 or DIV10
                return LorneLor.ENUM_FRAME_SPEED.DIV_1;
            }

            if (_colourControl.Value.Contains("LX"))
            {
                // 16 bit, low bandwidth
                return LorneLor.ENUM_FRAME_SPEED.DIV_10;
            }

            // 16 bit, full bandwidth
            return LorneLor.ENUM_FRAME_SPEED.DIV_2;
        }

        /// <summary>
        /// Binning is checked first, so any value other than 1x1 ignores the requested size.
        /// </summary>
        private LorneLor.ENUM_RESOLUTION GetResolutionMode(Size size, Size maxSize)
        {
            if (_binning.Value != "1x1")
            {
                return LorneLor.ENUM_RESOLUTION.ENUM_RESOLUTION_2;
            }

            if (size != maxSize)
            {
                return LorneLor.ENUM_RESOLUTION.ENUM_RESOLUTION_ROI;
            }

            return LorneLor.ENUM_RESOLUTION.ENUM_RESOLUTION_MAX;
        }
        
        /// <summary>
        /// Only stores the latest event arguments; GrabFrame does the copying.
        /// </summary>
        private void FrameReady(object sender, FrameReadyEventArgs frameReadyEventArgs)
        {
            _pendingFrame = frameReadyEventArgs;
        }

        /// <summary>
        /// Closes video before the camera, reversing the open order used in SetupGrabThread.
        /// </summary>
        protected override void TearDownGrabThrad()
        {
            _camera.CloseVideo();
            _camera.CloseCamera();
        }

        protected override BufferFrame GrabFrame(CancellationToken token)
        {
            // Busy-waits until a frame is stored or cancellation is requested; on cancellation it
            // returns null without taking the frame.
            SpinWait.SpinUntil(() => _pendingFrame != null || token.IsCancellationRequested);
            if (token.IsCancellationRequested)
                return null;

            // Takes the frame and empties the slot, so the next call waits for a new frame.
            var data = _pendingFrame;
            _pendingFrame = null;
            // The end time stamp records when the frame was collected here, not when the SDK
            // delivered it.
            var time = HighResolutionDateTime.UtcNow;

            var frame = CreateFrame(binning: _binning.Bin);
            frame.Info.EndTimeStamp = time;
            // 8-bit data arrives as bytes and 16-bit data as shorts. Data whose size does not
            // match the buffer returns null. For example, 1000 shorts match only a 2000-byte
            // buffer.
            if (data.Data is byte[] bData)
            {
                if (bData.Length != frame.BufferSize)
                    return null;
                frame.CopyFrom(bData);
            }
            else
            {
                var wData = (short[]) data.Data;
                if (wData.Length * 2 != frame.BufferSize)
                    return null;
                frame.CopyFrom(ReverseBytes(wData));
            }
            frame.Info.ExposureMs = _exposureControl.ExposureMs;
            frame.Info.CameraName = _name;
            frame.Info.SensorTemp = _tempControl.Value;

            return frame;
        }

        /// <summary>
        /// Swaps the two bytes of each sample in place and returns the same array; for example
        /// 0x1234 becomes 0x3412.
        /// </summary>
        private short[] ReverseBytes(short[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                short val = data[i];
                data[i] = (short)((val & 0xff) << 8 | (val & 0xff00) >> 8);
            }

            return data;
        }
    }
}
