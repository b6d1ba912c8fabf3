/*
 * Drives one Ximea camera through the xiApi.NET xiCam object, which the constructor opens by
 * device index and Dispose closes. GetControlsImpl builds the user controls, each bound to a named
 * camera parameter, and keeps the resolution control in _res. SetupGrabThread sets two acquisition
 * parameters and starts acquisition. GrabFrame then reads one image per call into a bitmap sized
 * from _res, and TearDownGrabThrad stops acquisition. The controls must therefore be built before
 * the first GrabFrame.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Base.Interfaces;
using System.Drawing.Imaging;
using xiApi.NET;

namespace RenreVia.Cameras.Ximea
{
  internal class CameraProxy : CameraProxyBase
  {
    /// <summary>
    /// Open device handle shared by every feature built in GetCameraControls; they read and write
    /// camera parameters through it directly.
    /// </summary>
    private readonly xiCam _camera;
    private ResolutionPropertyControl _res;
    private ColourSpacePropertyControl _colourPropertyControl;

    public CameraProxy(DeviceTagData dtd)
      : base(dtd)
    {
      Logger.LogStart();
      _camera = new xiCam();
      // DeviceTag holds the index assigned during enumeration, from 0 to the device count minus
      // one.
      _camera.OpenDevice((int)dtd.DeviceTag);
      Logger.LogEnd();
    }

    protected override void Dispose(bool disposing)
    {
      Logger.LogStart();
      _camera.CloseDevice();
      Logger.LogEnd();
      base.Dispose(disposing);
    }

    protected override void BeginStopPreview()
    {
    }

    protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
    {
      Logger.LogStart();
      var controlMap = new ControlMap
      {
        { CategoryNames.CameraControls, GetCameraControls(previewControl) },
      };
      Logger.LogEnd();
      return controlMap;
    }

    private List<IBasePropertyControl> GetCameraControls(IPreviewControl previewControl)
    {
      Logger.LogStart();
      var controls = new List<IBasePropertyControl>();

      // The four region-of-interest features map straight onto the camera's width, height and
      // offset parameters, and reading any of them queries the device.
      var roiWidthFeat = new IntFeature(ControlNames.Dummy, _camera, "width", "width:min", "width:max");
      var roiHeightFeat = new IntFeature(ControlNames.Dummy, _camera, "height", "height:min", "height:max");
      var roiLeftFeat = new IntFeature(ControlNames.Pan, _camera, "offsetX", "offsetX:min", "offsetX:max");
      var roiTopFeat = new IntFeature(ControlNames.Tilt, _camera, "offsetY", "offsetY:min", "offsetY:max");
      var res = new ResolutionPropertyControl(roiWidthFeat, roiHeightFeat, roiLeftFeat, roiTopFeat, previewControl);

      _colourPropertyControl = new ColourSpacePropertyControl(new EnumFeature(ControlNames.ColourSpace, new List<string> { "MONO8" }), GetColourSpaces(),
        previewControl);
      var gainFeature = new FloatFeature(ControlNames.Gain, _camera, "gain", "gain:min", "gain:max");
      // Setting Value here writes 200 to the camera's exposure parameter as soon as the control
      // list is built.
      var exposureFeature = new IntAsFloatFeature(ControlNames.Exposure, _camera, "exposure", "exposure:min", "exposure:max") { Value = 200 };

      controls.Add(res);
      controls.Add(_colourPropertyControl);

      // DisplayScaling 1e-3 shows the raw integer scaled down, so a raw 200 appears as 0.2.
      DoublePropertyControl exposureControl = new DoublePropertyControl(exposureFeature, null, previewControl)
      {
        Id = CommonPropertyIDs.Exposure,
        Logarithmic = true,
        DisplayScaling = 1e-3
      };
      controls.Add(new ExposureDoublePropertyControl(exposureControl, RawExposureValueType.RawMicroSeconds, 0.001));

      controls.Add(new DoublePropertyControl(gainFeature, null, previewControl) { Id = CommonPropertyIDs.Gain });

      var serChooser = new OutputFormatChooser("ser");
      controls.Add(serChooser);

      // Kept for GrabFrame, which sizes every frame buffer from the current region of interest.
      _res = res;

      Logger.LogEnd();
      return controls;
    }

    public static List<ColourSpace> GetColourSpaces()
    {
      return new List<ColourSpace>
      {
        new ColourSpace(ColourSpaceId.RGB, "RGB32", 1, 4, false, 8),
        new ColourSpace(ColourSpaceId.Mono, "MONO8", 1, 1, false, 8),
      };
    }

    protected override void TearDownGrabThrad()
    {
      _camera.StopAcquisition();
    }

    protected override BufferFrame GrabFrame(System.Threading.CancellationToken token)
    {
      // The buffer is 8 bits per pixel at the width and height the resolution control reports at
      // the moment of the grab.
      var image = BufferFrame.CreateBitmap(_res.GetSize().Width, _res.GetSize().Height, PixelFormat.Format8bppIndexed);
      try
      {
        _camera.GetImage(image, 100000);
      }
      catch (Exception ex)
      {
        // A failed grab is logged and reported as a null frame instead of passing the exception to
        // the caller.
        Logger.Error(ex, "Failed to grab frame");
        return null;
      }

      return new BufferFrame(image, _colourSpaceInfo);
    }

    protected override void SetupGrabThread()
    {
      Logger.LogStart();

      // Both parameters are set before StartAcquisition so that they apply to the acquisition it
      // begins.
      _camera.SetParam("imgdataformat", 0);
      _camera.SetParam("buffer_policy", 1);

      _camera.StartAcquisition();
      Logger.LogEnd();
    }
  }
}
