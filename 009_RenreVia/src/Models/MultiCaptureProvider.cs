/*
 * Stands between the program and whichever capture provider the open device's plug-in creates, so
 * callers keep one object while providers come and go with OpenDevice and CloseDevice. The frame
 * transform and processor are stored here and handed to each new provider. Controls for the
 * selected focuser, wheel and mount are added to the provider's control list on each preview start
 * and removed on close. Provider events are re-raised unchanged, then mapped to the program's own
 * capture events; a flag set during CancelCapture makes a cancel report as cancelled rather than
 * stopped. Calls that need a device throw InvalidOperationException when none is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Models
{
    /// <summary>
    /// The one capture provider the program talks to: a facade over the capture provider of the
    /// device that is open, which the device's own enumerator creates when the device is opened.
    /// It turns the provider's raw events into the program's capture events (CaptureStarted,
    /// CaptureStopped ...), and keeps the selected focuser, wheel and mount controls in the
    /// device's control list.
    /// </summary>
    public class MultiCaptureProvider : IDisposable
    {
        private readonly Application _app;
        private readonly IImageDisplay _display;
        /// <summary>
        /// Controls this class added to the provider's control list, kept so that exactly these can
        /// be removed and disposed later.
        /// </summary>
        private readonly List<IBasePropertyControl> _hardwareControls = new List<IBasePropertyControl>();
        private ICaptureProvider _provider;
        /// <summary>
        /// Kept across devices: setting the transform or processor with no device open stores it
        /// for the next OpenDevice.
        /// </summary>
        private IFrameTransform _frameTransform;
        private IFrameProcessor _frameProcessor;
        /// <summary>
        /// True only inside CancelCapture, while the provider's StopCapture event may arrive.
        /// </summary>
        private bool _cancelling;

        public MultiCaptureProvider(Application app, IImageDisplay display)
        {
            _app = app;
            _display = display;
        }

        public event EventHandler<CaptureEventArgs> OnCaptureEvent;
        public event EventHandler<NotificationEventArgs> NotificationMessage;

        public ICaptureProvider CaptureProvider => _provider;

        public string DeviceName => _provider?.DeviceName;

        /// <summary>
        /// With no device open, the state properties report false or zero.
        /// </summary>
        public bool Previewing => _provider?.Previewing ?? false;

        public bool Capturing => _provider?.Capturing ?? false;

        public bool IsPaused => _provider?.IsPaused ?? false;

        public int CapturedFrameCount => _provider?.CapturedFrameCount ?? 0;

        public CaptureControl CaptureControl => _provider?.CaptureControl;

        public IFrameTransform FrameTransform
        {
            get => _frameTransform;
            set
            {
                _frameTransform = value;
                if (_provider != null) _provider.FrameTransform = value;
            }
        }

        public IFrameProcessor FrameProcessor
        {
            get => _frameProcessor;
            set
            {
                _frameProcessor = value;
                if (_provider != null) _provider.FrameProcessor = value;
            }
        }

        public bool HasDevice() => _provider != null && _provider.HasDevice();

        public bool GetCapability(DeviceCapability capability) => _provider != null && _provider.GetCapability(capability);

        public DeviceStatus GetStatus(bool allStats) => _provider?.GetStatus(allStats);

        public void OpenDevice(DeviceTagData dtd)
        {
            if (_provider != null)
                CloseDevice();
            // The provider comes from the plug-in stored in the device data, which
            // Application.FindCameras fills in.
            var provider = dtd.DeviceEnumerator.CreateCaptureProvider();
            // Handlers are attached and _provider is set before Initialize and OpenDevice, so
            // events raised while opening already reach the program and the state properties see
            // the new provider.
            provider.CaptureEvent += ProviderOnCaptureEvent;
            provider.NotificationMessage += ProviderOnNotificationMessage;
            provider.ErrorEvent += ProviderOnErrorEvent;
            _provider = provider;
            try
            {
                provider.Initialize(_display);
                provider.OpenDevice(dtd);
                provider.FrameTransform = _frameTransform;
                provider.FrameProcessor = _frameProcessor;
            }
            catch
            {
                // On any failure, the half-opened provider is unhooked and disposed, _provider is
                // null again, and the exception goes to the caller.
                ReleaseProvider();
                throw;
            }
        }

        public void CloseDevice()
        {
            if (_provider == null)
                return;
            try
            {
                // Capture is stopped and our controls are removed while the provider's control
                // list is still there. The finally block releases the provider even when closing
                // throws, and the exception still propagates.
                if (_provider.Capturing)
                    _provider.StopCapture();
                RemoveHardwareControls();
                _provider.CloseDevice();
            }
            finally
            {
                ReleaseProvider();
            }
        }

        private void ReleaseProvider()
        {
            var provider = _provider;
            // The field is cleared first, so nothing reads a provider that is being disposed; a
            // disposal error is logged, not thrown.
            _provider = null;
            if (provider == null) return;
            provider.CaptureEvent -= ProviderOnCaptureEvent;
            provider.NotificationMessage -= ProviderOnNotificationMessage;
            provider.ErrorEvent -= ProviderOnErrorEvent;
            try
            {
                provider.Dispose();
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Disposing capture provider", ex);
            }
        }

        /// <summary>
        /// Starts the preview, the selected focuser, wheel and mount controls joining the
        /// device's controls first; onStarted runs once the preview runs.
        /// </summary>
        public void StartPreview(Action onStarted)
        {
            // This first call only checks that a device is open, throwing before any hardware is
            // connected. Controls join before the preview starts, and onStarted runs on the
            // calling thread after StartPreview returns.
            Provider();
            AddHardwareControls();
            Provider().StartPreview();
            onStarted?.Invoke();
        }

        public void StopPreview()
        {
            // Does nothing when no device is open or no preview is running.
            if (_provider != null && _provider.Previewing)
                _provider.StopPreview("Stopped by user");
        }

        public bool PrepareToCapture(IFileNameProvider fileNameProvider) => Provider().PrepareToCapture(fileNameProvider);

        public void RunCapture(int? frameCountLimit)
        {
            // CaptureStarted is sent only when the provider reports that the capture runs.
            if (Provider().RunCapture(frameCountLimit))
                Send(CaptureEvents.CaptureStarted);
        }

        public void StopCapture()
        {
            Provider().StopCapture();
        }

        /// <summary>
        /// Stops a capture that is prepared or running and reports it cancelled, not stopped.
        /// </summary>
        public void CancelCapture()
        {
            // The flag makes ProviderOnCaptureEvent skip CaptureStopped, and finally clears it
            // even if stopping throws. CaptureCancelled is sent whether or not a capture was
            // running, but not when stopping throws or no device is open, since the exception
            // passes it by.
            _cancelling = true;
            try
            {
                if (Provider().Capturing)
                    Provider().StopCapture();
            }
            finally
            {
                _cancelling = false;
            }
            Send(CaptureEvents.CaptureCancelled);
        }

        public void PauseUnpause() => Provider().PauseUnpause();

        /// <summary>
        /// Writes one frame through the file name provider; throws when no frame was written.
        /// </summary>
        public void TryCaptureSingleFrame(IFileNameProvider fileNameProvider)
        {
            // No cancellation is possible here, and a false result becomes an exception for the
            // caller.
            if (!Provider().CaptureSingleFrame(fileNameProvider, true, CancellationToken.None))
                throw new InvalidOperationException("The camera did not deliver a frame");
        }

        public void UpdateFrame() => _provider?.UpdateFrame();

        /// <summary>
        /// The open provider's own Options menu items (e.g. the LX settings), or none.
        /// </summary>
        public IEnumerable<ToolStripMenuItem> MakeMenuOptions()
        {
            // Reflection looks for a public parameterless MakeMenuOptions on the provider's own
            // type. A provider without one, or one returning null, gives an empty list, and
            // non-menu items such as separators are dropped.
            var method = _provider?.GetType().GetMethod("MakeMenuOptions", Type.EmptyTypes);
            var items = method?.Invoke(_provider, null) as IEnumerable<ToolStripItem>;
            return items?.OfType<ToolStripMenuItem>().ToList() ?? new List<ToolStripMenuItem>();
        }

        private ICaptureProvider Provider()
        {
            // Gate for every call that needs an open device.
            if (_provider == null)
                throw new InvalidOperationException("No camera is open");
            return _provider;
        }

        private void AddHardwareControls()
        {
            var cc = _provider?.CaptureControl;
            // Nothing is added when the provider has no control list. Earlier controls are removed
            // first, so repeated preview starts do not add duplicates.
            if (cc == null) return;
            RemoveHardwareControls();
            TryAdd(cc, () =>
            {
                var focuser = _app.Focusers?.SelectedFocuser;
                if (focuser == null) return null;
                // Each selected device is connected here, at preview start, before its control is
                // made.
                focuser.Connected = true;
                return focuser.GetControl();
            }, "focuser");
            TryAdd(cc, () =>
            {
                var wheel = _app.Wheels?.SelectedWheel;
                if (wheel == null) return null;
                wheel.Connected = true;
                return new WheelPropertyControl(new PropertyName("Filter Wheel"), wheel, _provider, _app.MainWindow);
            }, "filter wheel");
            TryAdd(cc, () =>
            {
                var mount = _app.Mounts?.SelectedMount;
                if (mount == null) return null;
                mount.Connected = true;
                // Connected is read back after it is set, and no mount control is added if the
                // connection did not take.
                return mount.Connected ? mount.GetControl() : null;
            }, "mount");
        }

        private void TryAdd(CaptureControl cc, Func<IBasePropertyControl> make, string what)
        {
            try
            {
                // A null control means nothing is selected, and only a control that was actually
                // added is tracked. A failure becomes a warning notification, and the other
                // devices are still tried.
                var control = make();
                if (control == null) return;
                cc.AddControl(CategoryNames.ScopeControls, control);
                _hardwareControls.Add(control);
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Adding " + what + " control", ex);
                NotificationMessage?.Invoke(this, new NotificationEventArgs(
                    new NotificationMessage($"The {what} could not be connected: {ex.Message}", NotificationStatus.Warning)));
            }
        }

        private void RemoveHardwareControls()
        {
            var cc = _provider?.CaptureControl;
            // Uses the current provider's control list; controls that are IDisposable are disposed
            // after removal.
            foreach (var control in _hardwareControls)
            {
                cc?.RemoveControl(control);
                (control as IDisposable)?.Dispose();
            }
            _hardwareControls.Clear();
        }

        private void ProviderOnCaptureEvent(object sender, CaptureEventArgs e)
        {
            // Listeners get the raw event first, then any derived one. StopCapture becomes
            // CaptureStopped unless CancelCapture is running, DeviceLost during a capture becomes
            // CaptureAborted, and DrainingWriteQueue becomes BufferedWritePending with its detail
            // or, failing that, its tag as text.
            OnCaptureEvent?.Invoke(this, e);
            switch (e.CaptureEvent)
            {
                case CaptureEvents.StopCapture:
                    if (!_cancelling) Send(CaptureEvents.CaptureStopped, e.Detail);
                    break;
                case CaptureEvents.DeviceLost:
                    if (Capturing) Send(CaptureEvents.CaptureAborted, e.Detail);
                    break;
                case CaptureEvents.DrainingWriteQueue:
                    Send(CaptureEvents.BufferedWritePending, e.Detail ?? e.Tag?.ToString());
                    break;
            }
        }

        private void ProviderOnNotificationMessage(object sender, NotificationEventArgs e)
        {
            NotificationMessage?.Invoke(this, e);
        }

        private void ProviderOnErrorEvent(object sender, ErrorMsgEventArgs e)
        {
            // Errors are logged and reported as notifications, using the exception's message, or
            // "Camera error" when the event has no message at all.
            Tracer.Trace(LogLevel.Error, "Capture provider error: {0}", e.Message);
            NotificationMessage?.Invoke(this, new NotificationEventArgs(
                new NotificationMessage(e.Message ?? e.Exception?.Message ?? "Camera error", NotificationStatus.Error)));
        }

        private void Send(CaptureEvents captureEvent, string detail = null)
        {
            OnCaptureEvent?.Invoke(this, new CaptureEventArgs { CaptureEvent = captureEvent, Detail = detail });
        }

        public void Dispose()
        {
            // Disposing closes any open device; this class holds nothing else to release.
            CloseDevice();
        }
    }
}
