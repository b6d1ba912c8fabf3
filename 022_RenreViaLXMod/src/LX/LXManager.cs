/*
 * Runs long-exposure (LX) mode for one capture device. It picks an LX control from the factory
 * list using the control type saved in settings, opens it, and installs a shared
 * LXCaptureTransform as the capture's transform. The exposure value moves from LXExposureControl's
 * Changed event into that transform. The menu items from MakeMenuOptions let the user switch
 * controls: a click leaves LX mode, shows the chosen control's config dialog, saves the settings
 * and restarts preview. Capture calls go through the transform, and single-frame capture also
 * needs EnableLXMode to have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Properties;

namespace RenreVia.LXMod.LX
{
  internal class LXManager : IDisposable
  {
    /// <summary>
    /// Filled once at construction; both FindControl and MakeMenuOptions read from this same list.
    /// </summary>
    private readonly List<ILXControl> _allControls;
    private readonly SPCLXCapture _cap;
    private readonly IWin32Window _parentWindow;
    
    /// <summary>
    /// Created once and set to null only by Dispose; several members treat null as the disposed
    /// state.
    /// </summary>
    private LXCaptureTransform _lxCaptureTransform;
    /// <summary>
    /// The active control; being non-null is what IsInLXMode reports.
    /// </summary>
    private ILXControl _lxControl;
    

    public LXManager(SPCLXCapture cap, IWin32Window parentWindow)
    {
      _cap = cap;
      _parentWindow = parentWindow;
      _allControls = LXControlFactory.GetAvailableControls();
      _lxCaptureTransform = new LXCaptureTransform();
      LXExposureControl = new LXExposureControl();
      // Every change to the exposure control is pushed straight into the transform.
      LXExposureControl.Changed += _lxExposureControl_Changed;
    }

    public FrameProgress FrameProgress
    {
      get
      {
        // Returns null outside LX mode even though the transform still exists.
        return _lxCaptureTransform == null || _lxControl == null
          ? null
          : _lxCaptureTransform.GetFrameProgress();
      }
    }

    public bool Capturing { get; private set; }


    public int NumCapturedFrames
    {
      get
      {
        return _lxCaptureTransform == null
          ? 0
          : _lxCaptureTransform.NumCapturedFrames;
      }
    }

    public LXExposureControl LXExposureControl { get; }

    public bool IsInLXMode
    {
      get
      {
        return _lxControl != null;
      }
    }

    public void Dispose()
    {
      if (_lxCaptureTransform != null)
      {
        _lxCaptureTransform.Dispose();
        _lxCaptureTransform = null;
      }
    }

    private void _lxExposureControl_Changed(object sender, EventArgs e)
    {
      SetLongExposureDuration();
    }

    private void SetLongExposureDuration()
    {
      _lxCaptureTransform.Exposure = LXExposureControl.Value;
    }

    internal bool EnableLXMode(Size? videoSize)
    {
      // Looks up the control by the TypeID stored in settings; with no match it returns false
      // before the capture is touched.
      _lxControl = FindControl(Settings.Default.LXControlType);
      if (_lxControl == null)
      {
        return false;
      }
      _lxControl.LoadConfig(Settings.Default.LXControlConfig);
      // If the port fails to open or no exposure line is set, DisableLXMode rolls back by closing
      // the control and detaching the transform.
      if (_lxControl == null || !_lxControl.Open() || !_lxControl.CanTakeLongExposures())
      {
        DisableLXMode();
        return false;
      }
      // The transform is attached and given its control and size first, then the current exposure
      // is pushed, so the first frame uses the current value.
      _cap.CaptureTransform = _lxCaptureTransform;
      _lxCaptureTransform.SetLXControl(_lxControl);
      _lxCaptureTransform.SetSize(videoSize);
      SetLongExposureDuration();
      return true;
    }

    private ILXControl FindControl(string p)
    {
      // Returns the first control whose TypeID matches, or null.
      return _allControls.FirstOrDefault(lxc => lxc.TypeID == p);
    }

    internal void DisableLXMode()
    {
      // Detaches the transform from the capture before the control's port is closed.
      _cap.CaptureTransform = null;
      if (_lxControl != null)
      {
        _lxControl.Close();
        _lxControl = null;
      }
      // The transform is kept so that a later EnableLXMode can reuse it.
      _lxCaptureTransform.SetLXControl(null);
    }

    internal bool StartCapturing(IFileNameProvider fnp, Size? videoSize)
    {
      if (_lxCaptureTransform == null)
      {
        return false;
      }
      _lxCaptureTransform.StartCapturing(fnp, videoSize, false);
      Capturing = true;
      return true;
    }

    internal void StopCapturing()
    {
      Capturing = false;
      _lxCaptureTransform.StopCapturing();
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public List<ToolStripItem> MakeMenuOptions()
    {
      var currentControl = Settings.Default.LXControlType;
      var tsis = new List<ToolStripItem>();

      foreach(var lxc in _allControls)
      {
        // Only controls whose IsAvailable is true get an item; for example, the serial control is
        // left out when no ports exist.
        if(lxc.IsAvailable())
        {
          // The Tag carries the control instance that tsmi_Click reads back.
          var tsmi = new ToolStripMenuItem {Text = lxc.Description, Tag = lxc};
          tsmi.Click += tsmi_Click;
          if(lxc.TypeID == currentControl)
          {
            tsmi.Checked = true;
          }
          tsis.Add(tsmi);
        }
      }
      return tsis;
    }

    internal bool Configure()
    {

      // When the dialog returns OK, both the config and the type are saved, so the next
      // EnableLXMode loads this control.
      if(_lxControl.DoConfigControl(_parentWindow))
      {
        Settings.Default.LXControlConfig = _lxControl.GetConfig();
        Settings.Default.LXControlType = _lxControl.TypeID;
        Settings.Default.Save();
        return true;
      }
      return false;
    }

    public void ConfigureDefault()
    {
      var desiredControl = FindControl(Settings.Default.LXControlType);
      if (desiredControl == null)
      {
        return;
      }
      // Passing null as the old control means a cancelled dialog leaves no active control.
      Configure(null, desiredControl);
    }

    private void tsmi_Click(object sender, EventArgs e)
    {
      var oldControl = _lxControl;
      var tsmi = (ToolStripMenuItem)sender;
      var newControl = tsmi.Tag as ILXControl;
      
      // Leaves LX mode before switching, so the previous control's port is closed.
      DisableLXMode();

      Configure(oldControl, newControl);
    }

    private void Configure(ILXControl oldControl, ILXControl control)
    {
      // Makes the chosen control active for the duration of Configure(); if the dialog is
      // cancelled, the previous value is restored.
      _lxControl = control;

      if (!Configure())
      {
        _lxControl = oldControl;
      }

      // Preview is restarted whether or not the dialog was accepted.
      _cap.StopPreview();
      _cap.StartPreview();
    }

    internal bool CaptureSingleFrame(IFileNameProvider fnp, Size? videoSize)
    {
      // Unlike StartCapturing, this also requires an active control.
      if (_lxCaptureTransform == null || !IsInLXMode)
      {
        return false;
      }
      return _lxCaptureTransform.CaptureSingleFrame(fnp, videoSize);
    }

    internal OutputFormatChooser GetOutputFormatChooser()
    {
      return _lxCaptureTransform?.OutputFormatChooser;
    }
  }
}
