/*
 * Simulates a camera without hardware. MockCameraProxy builds a control set like the real proxy's,
 * but backed by in-memory features. Each GrabFrame sleeps for the exposure time, loads a test
 * image, blurs it and draws it with a small random shift and rotation, imitating a live, unsteady
 * feed. The Mock*Feature classes hold their values in properties instead of camera parameters.
 * FeatureBase supplies the name and the availability flags shared by the features here and in the
 * real camera's feature classes, and EnumFeature offers a fixed list of choices. GetControlsImpl
 * must run before GrabFrame, which reads the exposure control it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using AForge.Imaging.Filters;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Ximea
{

  public class MockCameraProxy : CameraProxyBase
  {
    private ColourSpacePropertyControl _colourPropertyControl;
    private ResolutionPropertyControl _resolutionPropertyControl;
    private ExposureDoublePropertyControl _exposureControl;
    private readonly Random _rand = new Random();

    public MockCameraProxy(DeviceTagData dtd) : base(dtd) { }

    protected override void BeginStopPreview()
    {
    }

    protected override ControlMap GetControlsImpl(IPreviewControl previewControl)
    {
      var controlMap = new ControlMap();

      // various colour spaces
      var colourSpaces = CameraProxy.GetColourSpaces();
      colourSpaces.Add(new ColourSpace(ColourSpaceId.Mono, "MONO16", 2, 1, false,16));
      colourSpaces.Add(new ColourSpace(ColourSpaceId.Bayer_GBRG, "RAW16", 2, 1, false, 16));

      _colourPropertyControl = new ColourSpacePropertyControl(new EnumFeature(ControlNames.ColourSpace, colourSpaces.Select(x => x.Name).ToList()), colourSpaces,
        previewControl)
      {
        Value = "RGB32",
      };

      // Each MockIntFeature starts at its maximum, so the resolution reads 1280 by 960 with zero
      // offsets.
      _resolutionPropertyControl = new ResolutionPropertyControl(new MockIntFeature(1280, 1280), new MockIntFeature(960, 960), new MockIntFeature(0, 0),
        new MockIntFeature(0, 0), previewControl)
      {
        Id = CommonPropertyIDs.Resolution,
      };


      _exposureControl = new ExposureDoublePropertyControl(new DoublePropertyControl(new MockFloatFeature(ControlNames.Exposure), null, previewControl)
      {
        Id = CommonPropertyIDs.Exposure,
        Logarithmic = true,
        DisplayScaling = 1e-3
      }, RawExposureValueType.RawMicroSeconds, 0.001);
      // Gain ranges from 0 to 100 and, starting at its maximum, begins at 100.
      var gainControl = new IntPropertyControl(new MockIntFeature(0, 100) { Name = ControlNames.Gain }, new MockBoolFeature(), null)
      {
        Id = CommonPropertyIDs.Gain
      };
      var gammaControl = new DoublePropertyControl(new MockFloatFeature(ControlNames.Gamma), new MockBoolFeature(), null);

      var controls = new List<IBasePropertyControl>
      {
        _colourPropertyControl,
        _resolutionPropertyControl,
        _exposureControl,
        gainControl,
        gammaControl
      };

      var serChooser = new OutputFormatChooser("ser");
      controls.Add(serChooser);

      controlMap.Add(CategoryNames.CameraControls, controls);

      // Sets the simulated exposure to one second, which GrabFrame then sleeps for on each frame.
      _exposureControl.ExposureMs = 1000;

      return controlMap;
    }

    protected override void TearDownGrabThrad()
    {
    }

    protected override BufferFrame GrabFrame(System.Threading.CancellationToken token)
    {
      // Sleeping for the exposure time ties frame rate to the exposure setting: 1000 ms allows at
      // most about one frame per second.
      Thread.Sleep((int)_exposureControl.ExposureMs);
      using (var image = new Bitmap(@"..\TestFiles\m13.png"))
      {
        var w = image.Width;
        var h = image.Height;
        var img = BufferFrame.CreateBitmap(w, h, image.PixelFormat);
        var rand = new Random();
        var delta = 50;
        // rand.Next(50) yields 0 to 49, so after subtracting 25 and dividing by 10 the shifts lie
        // between -2.5 and 2.4 pixels.
        var tx = (rand.Next(delta) - delta/2) / 10.0f;
        var ty = (rand.Next(delta) - delta/2) / 10.0f;
        // Same range as the shifts; it is halved when applied, giving -1.25 to 1.2 degrees.
        var rot = (rand.Next(delta) - delta / 2) / 10.0f;
        // Blur strength is rand.Next(50) / 20, from 0 to 2.45, and it is applied to the loaded
        // image in place before drawing.
        var gaussian = new GaussianBlur(rand.Next(delta) / 20.0f);
        gaussian.ApplyInPlace(image);
        using (var gfx = Graphics.FromImage(img))
        {
          gfx.Clear(Color.Black);
          // With Append, the jitter translation comes first, then the image centre is moved to the
          // origin, rotated and moved back, so the rotation turns about the centre.
          gfx.TranslateTransform(tx, ty);
          gfx.TranslateTransform(-w / 2.0f, -h / 2.0f, MatrixOrder.Append);
          gfx.RotateTransform(rot / 2, MatrixOrder.Append);
          gfx.TranslateTransform(w / 2.0f, h / 2.0f, MatrixOrder.Append);

          // A new ColorMatrix is the identity, and Matrix33 keeps alpha at full scale, so colours
          // draw unchanged.
          ColorMatrix cm = new ColorMatrix();
          cm.Matrix33 = 1.0f;
          ImageAttributes ia = new ImageAttributes();
          ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

          gfx.DrawImage(image, new Rectangle(0, 0, w, h), 0, 0, w, h, GraphicsUnit.Pixel, ia);
          // The frame records the exposure it was made with, so consumers see the simulated value.
          return new BufferFrame(img, _colourSpaceInfo) { Info = { ExposureMs = _exposureControl.ExposureMs } };
        }
      }
    }

    protected override void SetupGrabThread()
    {
    }

    public class MockFloatFeature : FeatureBase, IDoubleFeature
    {
      public MockFloatFeature(PropertyName name) : base(name)
      {
        // The range is 0 to 1,000,000 with a starting value of 0; nothing here clamps Value to
        // that range.
        Minimum = 0;
        Maximum = 1000000;
        Value = 0;
      }

      public double Minimum { get; }
      public double Maximum { get; }
      public double Value { get; set; }
    }
  }

  public class MockIntFeature : FeatureBase, IIntFeature
  {
    public MockIntFeature(int min, int max) : base(ControlNames.Dummy)
    {
      Minimum = min;
      Maximum = max;
      // Value starts at the maximum, which is why the mock resolution and gain controls begin at
      // their top values.
      Value = max;
      Step = 1;
    }
    public long Minimum { get; }
    public long Maximum { get; }
    public long Value { get; set; }
    public long Step { get; }
  }

  public class MockBoolFeature : FeatureBase, IBoolFeature, IBoolSwitch
  {
    public MockBoolFeature() : base(ControlNames.Dummy)
    {
      Value = false;
    }

    public bool Value { get; set; }
    public bool Enabled { get { return true; } }
  }

  public class FeatureBase
  {
    /// <summary>
    /// Every flag starts true, so controls treat each feature as present, readable and writable.
    /// </summary>
    protected FeatureBase(PropertyName name)
    {
      Name = name;
      IsImplemented = true;
      IsAvailable = true;
      IsReadable = true;
      IsWritable = true;
    }

    public PropertyName Name { get; set; }
    public bool IsImplemented { get; protected set; }
    public bool IsAvailable { get; protected set; }
    public bool IsReadable { get; protected set; }
    public bool IsWritable { get; protected set; }
    public string Id { get; private set; }

    public virtual void Refresh()
    {
    }

    public virtual void ApplyValue()
    {
    }
  }

  public class EnumFeature : FeatureBase, IEnumFeature
  {
    private readonly List<string> _availableValues;

    public EnumFeature(PropertyName name, List<string> values)
      : base(name)
    {
      // The caller's list is kept by reference, and GetAvailableValues returns that same list.
      _availableValues = values;
    }

    /// <summary>
    /// Starts as null until a control assigns one of the choices.
    /// </summary>
    public string Value { get; set; }

    public IEnumerable<string> GetAvailableValues()
    {
      return _availableValues;
    }

    public override void ApplyValue()
    {
    }
  }
}
