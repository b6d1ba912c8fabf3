/*
 * Holds the program's device state and routes capture activity between the capture facade, the
 * open camera and the UI. Initialize must run before Cameras is first read, because each Camera
 * built by FindCameras receives the capture facade and settings panel that Initialize stores.
 * Plug-ins are loaded once, and they are asked for devices on the first read of Cameras and on
 * each RefreshCameras. Selecting a camera closes the old one, opens the new one and raises
 * SelectedCameraChanged and DevicesUpdated. Capture events from the facade are re-raised with the
 * selected camera as sender, and UI work is marshalled through RunSyncInUIThread onto the main
 * window's thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using RenreVia.UI;
using Settings = RenreVia.Properties.Settings;

namespace RenreVia.Models
{
    /// <summary>
    /// The program's model, and the root object that Python scripts see as "RenreVia": the
    /// cameras the plug-ins in the program's folder find, the selected camera, transforms,
    /// reticules, focusers, wheels and mounts, notifications, capture events and settings.
    /// </summary>
    public class Application : IDisposable
    {
        /// <summary>
        /// Guards _cameras, so concurrent first reads of Cameras run only one search.
        /// </summary>
        private readonly object _camerasLock = new object();
        /// <summary>
        /// Plug-in enumerators are created on the first search and reused by every later one;
        /// Dispose disposes them.
        /// </summary>
        private List<IDeviceEnumerator> _enumerators;
        private List<Camera> _cameras;
        private Camera _selectedCamera;
        private MultiCaptureProvider _captureProvider;
        private IControlForm _controlForm;
        private IPreviewWindow _previewWindow;
        private bool _disposed;

        public Application(IEnablableWindow mainWindow)
        {
            MainWindow = mainWindow;
            Transforms = new Transforms(this);
            Reticules = new Reticules();
            Transforms.SelectedTransformChanged += (s, e) => ApplySelectedTransform();
            // The hub is static, so this handler keeps the instance referenced until Dispose
            // removes it.
            NotificationHub.NotificationSent += NotificationHubOnNotificationSent;
        }

        /// <summary>
        /// Joins the model to the preview panel and the camera settings panel, and finds the
        /// focusers, filter wheels and mounts. Holding Alt at start-up (altHeld) skips opening
        /// the last camera automatically.
        /// </summary>
        public void Initialize(IPreviewWindow previewWindow, IControlForm controlForm, bool altHeld)
        {
            _previewWindow = previewWindow;
            _controlForm = controlForm;
            // SafeStart is read by InitializeFirstPreview to decide whether the last camera is
            // reopened.
            SafeStart = altHeld;
            // The preview window is passed as an image display only if it implements
            // IImageDisplay; otherwise the facade gets null.
            _captureProvider = new MultiCaptureProvider(this, previewWindow as IImageDisplay);
            _captureProvider.OnCaptureEvent += CaptureProviderOnCaptureEvent;
            previewWindow?.Initialize(_captureProvider);
            // These device lists exist only after Initialize and stay null before it, which
            // DisposeOnClose allows for.
            Focusers = new Focusers(this);
            Wheels = new Wheels(this);
            Mounts = new Mounts(this);
        }

        public IEnablableWindow MainWindow { get; }

        public bool SafeStart { get; private set; }

        public Settings Settings => Settings.Default;

        public Transforms Transforms { get; }

        public Reticules Reticules { get; }

        public Focusers Focusers { get; private set; }

        public Wheels Wheels { get; private set; }

        public Mounts Mounts { get; private set; }

        public string TargetName { get; set; }

        public string CaptureFolder
        {
            get => Settings.CaptureFolder;
            set
            {
                // Each assignment is written to the settings store at once.
                Settings.CaptureFolder = value;
                Settings.Save();
            }
        }

        public IFileNameProvider LastFileNameProvider { get; set; }

        public ObservableCollection<CustomButton> CustomButtons { get; } = new ObservableCollection<CustomButton>();

        public bool WindowEnabled
        {
            // Without a main window, the model reports itself enabled and ignores sets.
            get => MainWindow == null || RunSyncInUIThread(() => MainWindow.Enabled);
            set
            {
                if (MainWindow != null)
                    RunSyncInUIThread(() => MainWindow.Enabled = value);
            }
        }

        #region Cameras

        /// <summary>
        /// Every device that the camera plug-ins (assemblies in the program's folder carrying
        /// [assembly: DeviceEnumeratorClass(...)]) report, grouped by plug-in. Found on first use.
        /// </summary>
        public IList<Camera> Cameras
        {
            get
            {
                IList<Camera> result;
                var found = false;
                // The search runs inside the lock, but DevicesUpdated is raised after the lock is
                // released, so handlers run without holding it. The found flag makes only the
                // reader that did the search raise the event.
                lock (_camerasLock)
                {
                    if (_cameras == null)
                    {
                        _cameras = FindCameras();
                        found = true;
                    }
                    // Callers get a read-only view. RefreshCameras replaces the list rather than
                    // changing it, so a view taken earlier keeps showing the old devices.
                    result = _cameras.AsReadOnly();
                }
                if (found)
                    DevicesUpdated?.Invoke(this, EventArgs.Empty);
                return result;
            }
        }

        /// <summary>
        /// Asks every plug-in again for its devices; the open camera keeps its entry.
        /// </summary>
        public void RefreshCameras()
        {
            lock (_camerasLock)
            {
                _cameras = FindCameras();
            }
            DevicesUpdated?.Invoke(this, EventArgs.Empty);
        }

        private List<Camera> FindCameras()
        {
            // Plug-ins are loaded once; a refresh asks the same enumerators for devices again and
            // does not load plug-in assemblies anew.
            if (_enumerators == null)
            {
                _enumerators = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute();
                Tracer.Trace(LogLevel.Info, "Found {0} camera plug-ins", _enumerators.Count);
            }
            var cameras = new List<Camera>();
            foreach (var enumerator in _enumerators)
            {
                try
                {
                    foreach (var dtd in enumerator.GetDevices())
                    {
                        // Filling in the enumerator lets MultiCaptureProvider.OpenDevice later
                        // create the capture provider from the device's own plug-in.
                        if (dtd.DeviceEnumerator == null)
                            dtd.DeviceEnumerator = enumerator;
                        var camera = new Camera(dtd, this, _captureProvider, _controlForm);
                        // The open camera keeps its object so its state and menu tick survive.
                        if (_selectedCamera != null && _selectedCamera.VideoDeviceId == camera.VideoDeviceId)
                            camera = _selectedCamera;
                        cameras.Add(camera);
                    }
                }
                catch (Exception ex)
                {
                    // A plug-in that throws is logged and skipped. Devices it yielded before
                    // failing stay in the list, and the remaining plug-ins are still asked.
                    Tracer.TraceException("Listing cameras of " + enumerator.GetType().FullName, ex);
                }
            }
            return cameras;
        }

        /// <summary>
        /// Opens the camera used last (Settings.VideoDevice), if it is still there.
        /// </summary>
        public void InitializeFirstPreview()
        {
            var last = Settings.VideoDevice;
            if (SafeStart || string.IsNullOrEmpty(last))
            {
                // When the last camera is not reopened (Alt held or no saved device), Any() still
                // reads Cameras, so the plug-ins are searched and DevicesUpdated fires.
                Cameras.Any();
                return;
            }
            // If no plug-in reports the saved device any more, no camera is selected.
            var camera = Cameras.FirstOrDefault(x => x.VideoDeviceId == last);
            if (camera != null)
                SelectedCamera = camera;
        }

        public bool IsCameraSelected => _selectedCamera != null;

        /// <summary>
        /// Setting it closes the open camera and opens the new one (null closes only).
        /// </summary>
        public Camera SelectedCamera
        {
            get => _selectedCamera;
            set
            {
                if (value == _selectedCamera)
                    return;
                // The old camera is closed before listeners hear of the change. If the new one
                // fails to open, the selection falls back to null and a second event reports it:
                // selecting B while A is open closes A, raises A→B, then raises B→null.
                var old = _selectedCamera;
                if (old != null)
                    CloseCamera(old);
                _selectedCamera = value;
                SelectedCameraChanged?.Invoke(this, new SelectionChangedEventArgs<Camera> { OldSelection = old, NewSelection = value });
                if (value != null)
                {
                    // The handler is subscribed before OpenDevice, so a capture start raised
                    // during opening is already forwarded; it is undone if opening fails.
                    value.CaptureStarting += CameraOnCaptureStarting;
                    if (!value.OpenDevice())
                    {
                        value.CaptureStarting -= CameraOnCaptureStarting;
                        _selectedCamera = null;
                        SelectedCameraChanged?.Invoke(this, new SelectionChangedEventArgs<Camera> { OldSelection = value, NewSelection = null });
                    }
                }
                // Raised after every real change, including a failed open.
                DevicesUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        private void CloseCamera(Camera camera)
        {
            // The handler is unsubscribed first, so nothing from the closing camera is forwarded.
            camera.CaptureStarting -= CameraOnCaptureStarting;
            try
            {
                // Capture is stopped before the preview, and both before the device closes. Any
                // failure is logged, and the settings panel is still cleared.
                if (camera.IsOpen)
                {
                    if (camera.Capturing)
                        camera.StopCapture();
                    if (camera.IsPreviewing)
                        camera.StopPreview();
                    camera.CloseDevice();
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Closing camera " + camera.DeviceName, ex);
            }
            // The panel is cleared on the UI thread because it is a window control.
            RunSyncInUIThread(() => _controlForm?.ClearControls());
        }

        private void CameraOnCaptureStarting(object sender, CaptureStartingEventArgs e)
        {
            // The camera stays the sender, so listeners can tell which camera is starting.
            CaptureStarting?.Invoke(sender, e);
        }

        private void ApplySelectedTransform()
        {
            // A transform change is pushed only to an open camera; otherwise OnPreviewStarted
            // applies the selected transform when a preview starts.
            if (_selectedCamera != null && _selectedCamera.IsOpen)
                _selectedCamera.ApplySelectedTransform();
        }

        /// <summary>
        /// Branding of the plug-in that drives the selected camera (none when no camera is open).
        /// </summary>
        public List<BrandingInfo> GetBrandingInfo()
        {
            // The enumerator comes from the selected camera's tag data, which FindCameras fills in
            // when it is missing.
            var enumerator = _selectedCamera?.GetTag().DeviceEnumerator;
            return Branding(enumerator == null ? new IDeviceEnumerator[0] : new[] { enumerator });
        }

        /// <summary>
        /// Empty until a first camera search has loaded the plug-ins.
        /// </summary>
        public List<BrandingInfo> GetAllBrandingInfo() => Branding(_enumerators ?? new List<IDeviceEnumerator>());

        private static List<BrandingInfo> Branding(IEnumerable<IDeviceEnumerator> enumerators)
        {
            var result = new List<BrandingInfo>();
            foreach (var enumerator in enumerators)
            {
                try
                {
                    var info = enumerator.GetBrandingInfo();
                    // Plug-ins returning null are skipped, and one that throws is logged without
                    // stopping the others.
                    if (info != null) result.Add(info);
                }
                catch (Exception ex)
                {
                    Tracer.TraceException("Branding of " + enumerator.GetType().FullName, ex);
                }
            }
            return result;
        }

        #endregion

        #region Capture events

        public event EventHandler<CaptureEventArgs> OnCaptureEvent;
        public event EventHandler<CaptureStartingEventArgs> CaptureStarting;
        public event EventHandler<SelectionChangedEventArgs<Camera>> SelectedCameraChanged;
        public event EventHandler<EventArgs> DevicesUpdated;

        public void SendCaptureEvent(Camera camera, CaptureEvents captureEvent)
        {
            OnCaptureEvent?.Invoke(camera, new CaptureEventArgs { CaptureEvent = captureEvent });
        }

        private void CaptureProviderOnCaptureEvent(object sender, CaptureEventArgs e)
        {
            // Facade events are re-raised with the selected camera as sender, which may be null. A
            // StartPreview event first sets up the settings panel and transforms for that camera.
            if (e.CaptureEvent == CaptureEvents.StartPreview && _selectedCamera != null)
                OnPreviewStarted(_selectedCamera);
            OnCaptureEvent?.Invoke(_selectedCamera, e);
        }

        /// <summary>
        /// A preview has started: the settings panel shows the camera's controls and the
        /// transforms that suit the preview's pixel format are offered.
        /// </summary>
        private void OnPreviewStarted(Camera camera)
        {
            // Everything runs synchronously on the UI thread, so the thread raising the event
            // waits until the panel and transforms are set up.
            RunSyncInUIThread(() =>
            {
                if (_controlForm != null && camera.CaptureControl != null)
                {
                    _controlForm.InitControls(camera.CaptureControl, camera.DeviceName);
                    _controlForm.ItemsEnabled = true;
                }
                var provider = _captureProvider.CaptureProvider;
                if (provider != null)
                    Transforms.PreviewPixelFormat = provider.GetTransformPixelFormat();
                camera.ApplySelectedTransform();
            });
        }

        #endregion

        #region Notifications and UI

        public event EventHandler<NotificationEventArgs> Notification;

        public void ShowNotification(NotificationMessage message)
        {
            Notification?.Invoke(this, new NotificationEventArgs(message));
        }

        private void NotificationHubOnNotificationSent(object sender, NotificationEventArgs e)
        {
            Notification?.Invoke(this, e);
        }

        public DialogResult ShowMessageBox(string text, string caption = null,
            MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            Tracer.Trace(LogLevel.Info, "Message box: {0}", text);
            // The text is logged first, and a null caption becomes "RenreVia". The box is shown on
            // the UI thread with the main window as owner.
            return RunSyncInUIThread(() => MessageBox.Show(MainWindow, text, caption ?? "RenreVia", buttons, icon, defaultButton));
        }

        public void RunSyncInUIThread(Action action)
        {
            // Invoke blocks until the action has run on the window's thread. When no marshalling
            // is needed (the window is not ISynchronizeInvoke, or the caller is already on its
            // thread), the action runs directly on the caller.
            if (MainWindow is ISynchronizeInvoke invoker && invoker.InvokeRequired)
                invoker.Invoke(action, null);
            else
                action();
        }

        public T RunSyncInUIThread<T>(Func<T> func)
        {
            if (MainWindow is ISynchronizeInvoke invoker && invoker.InvokeRequired)
                return (T)invoker.Invoke(func, null);
            return func();
        }

        /// <summary>
        /// The main window's title: program, version, open camera and capture folder.
        /// </summary>
        public string Caption
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                var caption = $"RenreVia v{version.Major}.{version.Minor}.{version.Build}";
                if (TimebombModel.IsBeta) caption += " (BETA)";
                if (_selectedCamera != null) caption += " - " + _selectedCamera.DeviceName;
                return caption + " - Capture folder: " + CaptureFolder;
            }
        }

        /// <summary>
        /// The Options menu items after its separator: choice of filter wheel, mount and focuser
        /// (with their properties), then the open camera's own options. Disabled while capturing.
        /// </summary>
        public List<ToolStripMenuItem> MakeMenuOptions()
        {
            // Items are disabled only while an open camera is capturing. The camera's own items
            // are appended only when a camera is open.
            var enabled = !(_selectedCamera?.IsOpen == true && _selectedCamera.Capturing);
            var items = new List<ToolStripMenuItem>
            {
                MakeChoiceMenu("Filter &Wheel", Wheels, () => Wheels.SelectedWheel, w => Wheels.SelectedWheel = w,
                    w => w.ShowProperties(MainWindow)),
                MakeChoiceMenu("&Mount", Mounts, () => Mounts.SelectedMount, m => Mounts.SelectedMount = m,
                    m => m.ShowProperties(MainWindow)),
                MakeChoiceMenu("&Focuser", Focusers, () => Focusers.SelectedFocuser, f => Focusers.SelectedFocuser = f,
                    f => f.ShowProperties(MainWindow))
            };
            if (_selectedCamera?.IsOpen == true)
                items.AddRange(_captureProvider.MakeMenuOptions());
            foreach (var item in items)
                item.Enabled = enabled;
            return items;
        }

        private ToolStripMenuItem MakeChoiceMenu<T>(string text, IEnumerable<T> devices, Func<T> getSelected,
            Action<T> select, Action<T> showProperties) where T : class
        {
            var menu = new ToolStripMenuItem(text);
            // The selection is read once, when the menu is built; Properties acts on that device
            // even if the selection changes before it is clicked.
            var selected = getSelected();
            var none = new ToolStripMenuItem("None") { Checked = selected == null };
            none.Click += (s, e) => Select(select, null);
            menu.DropDownItems.Add(none);
            foreach (var device in devices ?? Enumerable.Empty<T>())
            {
                // With T constrained to class, == compares references, so the tick marks the
                // selected object itself, not merely an equal one.
                var item = new ToolStripMenuItem(device.ToString()) { Checked = device == selected, Tag = device };
                item.Click += (s, e) => Select(select, device);
                menu.DropDownItems.Add(item);
            }
            menu.DropDownItems.Add(new ToolStripSeparator());
            // Properties is disabled while None is the selection.
            var properties = new ToolStripMenuItem("Properties...") { Enabled = selected != null };
            properties.Click += (s, e) =>
            {
                try
                {
                    showProperties(selected);
                }
                catch (Exception ex)
                {
                    Tracer.TraceException("Showing properties of " + selected, ex);
                    // A failure in a device's property dialog is logged and shown as a warning box
                    // instead of leaving the click handler.
                    ShowMessageBox(ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            };
            menu.DropDownItems.Add(properties);
            return menu;
        }

        private void Select<T>(Action<T> select, T device)
        {
            try
            {
                // A failed selection is logged and reported in a warning box.
                select(device);
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Selecting " + device, ex);
                ShowMessageBox(ex.Message, null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        #endregion

        #region Last capture

        public string GetLastOutputName() => LastFileNameProvider?.GetDisplayTarget();

        public string GetLastCaptureFilename() => LastFileNameProvider?.GetLastOutputFilename();

        /// <summary>
        /// Deletion is refused while an open camera captures, and when no last output is known.
        /// </summary>
        public bool CanDeleteLastOutput =>
            LastFileNameProvider != null && !(_selectedCamera?.IsOpen == true && _selectedCamera.Capturing);

        public void DeleteLastOutput()
        {
            if (!CanDeleteLastOutput) return;
            LastFileNameProvider.DeleteOutput();
            // The provider is dropped after deleting, so a second call does nothing.
            LastFileNameProvider = null;
        }

        #endregion

        #region Scripting

        /// <summary>
        /// Adds a toolbar button that runs action (for scripts).
        /// </summary>
        public CustomButton AddCustomButton(string name, Image image, string toolTipText, Action action)
        {
            var button = new CustomButton(name, image, action, toolTipText);
            // The collection is changed on the UI thread, so its change notifications reach bound
            // controls there.
            RunSyncInUIThread(() => CustomButtons.Add(button));
            return button;
        }

        public void RemoveCustomButton(CustomButton button)
        {
            RunSyncInUIThread(() => CustomButtons.Remove(button));
        }

        #endregion

        /// <summary>
        /// The main window is closing: the camera is closed and the hardware let go.
        /// </summary>
        public void DisposeOnClose()
        {
            // Clearing the selection closes the open camera first. Every focuser, wheel and mount
            // is collected before any is disposed; lists that were never created because
            // Initialize did not run are skipped.
            SelectedCamera = null;
            var disposers = new List<Action>();
            if (Focusers != null) disposers.AddRange(Focusers.Select(x => (Action)x.Dispose));
            if (Wheels != null) disposers.AddRange(Wheels.Select(x => (Action)x.Dispose));
            if (Mounts != null) disposers.AddRange(Mounts.Select(x => (Action)x.Dispose));
            foreach (var dispose in disposers)
                dispose();
        }

        public void Dispose()
        {
            // Repeated calls do nothing. The static hub handler is removed, the facade closes any
            // open device, and each plug-in is disposed in turn; a failing one is logged without
            // stopping the rest.
            if (_disposed) return;
            _disposed = true;
            NotificationHub.NotificationSent -= NotificationHubOnNotificationSent;
            _captureProvider?.Dispose();
            foreach (var enumerator in _enumerators ?? new List<IDeviceEnumerator>())
            {
                try
                {
                    enumerator.Dispose();
                }
                catch (Exception ex)
                {
                    Tracer.TraceException("Disposing camera plug-in", ex);
                }
            }
        }
    }
}
