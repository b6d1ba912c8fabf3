using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.LXMod.LX
{
  /// <summary>
  /// The exposure timing of an LX-modified webcam, run as the capture transform of its capture
  /// provider. On the frame clock it starts an exposure through the LX control, drops the frames
  /// that arrive while the sensor integrates, stops the exposure once the exposure time has
  /// passed, and keeps the next frame, the read-out of the long exposure: while capturing it is
  /// written to the capture file, then the next exposure starts.
  /// </summary>
  public class LXCaptureTransform : IFrameTransform, IFrameTransformCapabilities, IDisposable
  {
    private enum ExposureState
    {
      Idle,
      Integrating,
      ReadingOut
    }

    private readonly object _lock = new object();
    private readonly Stopwatch _exposureTimer = new Stopwatch();
    private ILXControl _lxControl;
    private ExposureState _state = ExposureState.Idle;
    private Size? _size;
    private IFileNameProvider _fnp;
    private ICaptureFileWriter _writer;
    private bool _capturing;
    private bool _stopAfterFirstFrame;
    private bool _lastWriteSucceeded;
    private ManualResetEvent _frameWritten = new ManualResetEvent(false);

    public LXCaptureTransform()
    {
      // Long exposures are saved as stills (PNG for these 8-bit frames) unless the user picks
      // another format.
      OutputFormatChooser = new OutputFormatChooser("png") { Automatic = true };
      OutputFormatChooser.Initialize(ColourSpaceId.RGB, 1, 8, 3);
      OutputFormatChooser.SetAppropriateFormat(true);
    }

    /// <summary>
    /// Exposure time in seconds.
    /// </summary>
    public double Exposure { get; set; } = 1.0;

    /// <summary>
    /// Frames kept (read-outs written) since capturing started.
    /// </summary>
    public int NumCapturedFrames { get; private set; }

    public OutputFormatChooser OutputFormatChooser { get; }

    /// <summary>
    /// Sets the LX control that times the exposures; null stops LX timing (an exposure under
    /// way is ended first).
    /// </summary>
    public void SetLXControl(ILXControl control)
    {
      lock (_lock)
      {
        if (_lxControl != null && _state == ExposureState.Integrating)
        {
          EndExposure();
        }
        _state = ExposureState.Idle;
        _lxControl = control;
      }
    }

    /// <summary>
    /// The video size, used to check the frames that are kept.
    /// </summary>
    public void SetSize(Size? size)
    {
      _size = size;
    }

    public FrameProgress GetFrameProgress()
    {
      lock (_lock)
      {
        return new FrameProgress
        {
          ExposureTimeSeconds = Exposure,
          ExposureElapsedSeconds = _state == ExposureState.Integrating ? _exposureTimer.Elapsed.TotalSeconds : 0
        };
      }
    }

    /// <summary>
    /// Writes each following read-out frame with the chosen output format; with
    /// stopAfterFirstFrame only the next one.
    /// </summary>
    public void StartCapturing(IFileNameProvider fnp, Size? size, bool stopAfterFirstFrame)
    {
      lock (_lock)
      {
        CloseWriter();
        _fnp = fnp;
        _size = size ?? _size;
        _stopAfterFirstFrame = stopAfterFirstFrame;
        _lastWriteSucceeded = false;
        _frameWritten.Reset();
        NumCapturedFrames = 0;
        _capturing = true;
      }
    }

    public void StopCapturing()
    {
      lock (_lock)
      {
        _capturing = false;
        CloseWriter();
      }
    }

    /// <summary>
    /// Waits for the read-out of the next whole exposure and writes it as a single file.
    /// </summary>
    public bool CaptureSingleFrame(IFileNameProvider fnp, Size? size)
    {
      fnp.Initialize(FileNameProviderModes.SingleFile, ".png");
      StartCapturing(fnp, size, true);
      // A whole exposure may be under way already: allow for two, plus read-out time.
      var timeout = TimeSpan.FromSeconds(2 * Exposure + 10);
      var written = _frameWritten.WaitOne(timeout);
      StopCapturing();
      return written && _lastWriteSucceeded;
    }

    public bool TransformFrame(ICapturedFrame frame)
    {
      lock (_lock)
      {
        if (_lxControl == null)
        {
          return false;
        }
        switch (_state)
        {
          case ExposureState.Idle:
            // This frame was integrated before the exposure began: dropped.
            BeginExposure();
            return false;
          case ExposureState.Integrating:
            if (_exposureTimer.Elapsed.TotalSeconds >= Exposure)
            {
              EndExposure();
              _state = ExposureState.ReadingOut;
            }
            return false;
          default:
            // The first frame after the exposure stopped holds the long exposure.
            KeepFrame(frame);
            BeginExposure();
            return true;
        }
      }
    }

    private void BeginExposure()
    {
      if (_lxControl.CanTurnAmpOff())
      {
        _lxControl.TurnAmpOff(true);
      }
      if (_lxControl.CanControlShutter())
      {
        _lxControl.ControlShutter(true);
      }
      _lxControl.StartExposure();
      _exposureTimer.Restart();
      _state = ExposureState.Integrating;
    }

    private void EndExposure()
    {
      _lxControl.StopExposure();
      _exposureTimer.Stop();
      if (_lxControl.CanControlShutter())
      {
        _lxControl.ControlShutter(false);
      }
      if (_lxControl.CanTurnAmpOff())
      {
        _lxControl.TurnAmpOff(false);
      }
    }

    private void KeepFrame(ICapturedFrame frame)
    {
      if (!_capturing)
      {
        return;
      }
      var info = frame.Info;
      if (_size.HasValue && (_size.Value.Width != info.Width || _size.Value.Height != info.Height))
      {
        Logger.Warn($"LX frame of {info.Width}x{info.Height} kept while the video size is {_size.Value.Width}x{_size.Value.Height}");
      }
      try
      {
        if (_writer == null)
        {
          _writer = OutputFormatChooser.GetWriter();
          if (_writer.CanSupportFormat(info.ColourSpaceId, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes) == ColourSpaceSupportLevel.NotSupported)
          {
            _writer.Dispose();
            _writer = OutputFormatChooser.GetWriter(info, "png");
          }
          _writer.Initialize(_fnp, info.ColourSpaceId, info.Width, info.Height, info.BytesPerPixelElement, info.EffectiveBitDepth, info.ColorPlanes, "LX");
        }
        // DirectShow frames arrive bottom-up.
        var copy = frame.Clone();
        copy.FlipVertical();
        _writer.WriteFrame(FrameReference.Attach(copy));
        NumCapturedFrames++;
        _lastWriteSucceeded = true;
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Writing LX frame");
        _lastWriteSucceeded = false;
      }
      if (_stopAfterFirstFrame)
      {
        _capturing = false;
        CloseWriter();
        _frameWritten.Set();
      }
    }

    private void CloseWriter()
    {
      var writer = _writer;
      _writer = null;
      if (writer == null)
      {
        return;
      }
      try
      {
        writer.Finish();
        _fnp?.OnCaptureComplete();
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Finishing LX capture file");
      }
      finally
      {
        writer.Dispose();
      }
    }

    public void SetActive(bool isActive)
    {
    }

    public bool WantsFrame => _lxControl != null;

    public UserControl GetControl() => null;

    public string Status => _lxControl == null ? null : GetFrameProgress().ProgressText;

    public IFrameTransformCapabilities Capabilities => this;

    public bool SetROIRect(Rectangle value) => false;

    public bool SupportsROI => false;

    public bool RequiresROI => false;

    public bool SupportsPixelFormat(PixelFormat pixelFormat) => true;

    public bool AltersImage => false;

    public bool AcceptsRawFrame() => true;

    public bool RequiresLiveMode => true;

    public string Name => nameof(LXCaptureTransform);

    public void Dispose()
    {
      SetLXControl(null);
      StopCapturing();
      _frameWritten?.Dispose();
      _frameWritten = null;
    }
  }
}
