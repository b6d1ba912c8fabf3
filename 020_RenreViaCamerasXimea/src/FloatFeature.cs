/*
 * Adapts named xiApi camera parameters to the property-control feature interfaces. Each class
 * stores the parameter names for the value, minimum and maximum, and forwards every read and write
 * to the camera. Nothing is cached, so each access reflects the device's current state.
 * FloatFeature works with float parameters and IntFeature with integer ones. IntAsFloatFeature
 * presents an integer parameter as a double so that a double-valued control can drive it.
 */
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using xiApi.NET;

namespace RenreVia.Cameras.Ximea
{
  internal class FloatFeature : FeatureBase, IDoubleFeature
  {
    readonly xiCam _camera;
    private readonly string _valuePrm;
    private readonly string _minPrm;
    private readonly string _maxPrm;

    public FloatFeature(PropertyName name, xiCam camera, string valuePrm, string minPrm, string maxPrm) : base(name)
    {
      _camera = camera;
      _valuePrm = valuePrm;
      _minPrm = minPrm;
      _maxPrm = maxPrm;
      // The log line reads minimum, maximum and current value, so construction queries the camera
      // three times.
      Logger.Debug(string.Format("Float Feature {0} created : {1}-{2} (current={3})", name, Minimum, Maximum, Value));
    }

    public double Minimum
    {
      get
      {
        return _camera.GetParamFloat(_minPrm);
      }
    }

    public double Maximum
    {
      get
      {
        return _camera.GetParamFloat(_maxPrm);
      }
    }

    public double Value
    {
      get
      {
        return _camera.GetParamFloat(_valuePrm);
      }
      set
      {
        // The double is narrowed to float before it is sent to the camera.
        _camera.SetParam(_valuePrm, (float)value);
      }
    }

    /// <summary>
    /// Step is the constant 1; the camera is not asked for an increment.
    /// </summary>
    public long Step { get { return 1; } }
  }

  internal class IntFeature : FeatureBase, IIntFeature
  {
    readonly xiCam _camera;
    private readonly string _valuePrm;
    private readonly string _minPrm;
    private readonly string _maxPrm;

    public IntFeature(PropertyName name, xiCam camera, string valuePrm, string minPrm, string maxPrm) : base(name)
    {
      _camera = camera;
      _valuePrm = valuePrm;
      _minPrm = minPrm;
      _maxPrm = maxPrm;
      // Like the float version, construction reads all three parameters from the device for the
      // log.
      Logger.Debug(string.Format("Int Feature {0} created : {1}-{2} (current={3})", name, Minimum, Maximum, Value));
    }

    public long Minimum
    {
      get
      {
        return _camera.GetParamInt(_minPrm);
      }
    }

    public long Maximum
    {
      get
      {
        return _camera.GetParamInt(_maxPrm);
      }
    }

    public long Value
    {
      get
      {
        return _camera.GetParamInt(_valuePrm);
      }
      set
      {
        // The value is narrowed to int, so only values within int range carry through as given.
        _camera.SetParam(_valuePrm, (int)value);
      }
    }
    public long Step { get { return 1; } }
  }

  /// <summary>
  /// Lets a double-valued control edit an integer camera parameter: reads widen the integer to
  /// double, and writes convert back.
  /// </summary>
  internal class IntAsFloatFeature : FeatureBase, IDoubleFeature
  {
    readonly xiCam _camera;
    private readonly string _valuePrm;
    private readonly string _minPrm;
    private readonly string _maxPrm;

    public IntAsFloatFeature(PropertyName name, xiCam camera, string valuePrm, string minPrm, string maxPrm) : base(name)
    {
      _camera = camera;
      _valuePrm = valuePrm;
      _minPrm = minPrm;
      _maxPrm = maxPrm;
      Logger.Debug(string.Format("IntAsFloat Feature {0} created : {1}-{2} (current={3})", name, Minimum, Maximum, Value));
    }

    public double Minimum
    {
      get
      {
        return _camera.GetParamInt(_minPrm);
      }
    }

    public double Maximum
    {
      get
      {
        return _camera.GetParamInt(_maxPrm);
      }
    }

    public double Value
    {
      get
      {
        return _camera.GetParamInt(_valuePrm);
      }
      set
      {
        // The cast truncates toward zero, so setting 200.7 writes 200 and setting -0.5 writes 0.
        _camera.SetParam(_valuePrm, (int)value);
      }
    }

    public long Step { get { return 1; } }
  }
}
