/*
 * Main window of a camera capture application. It builds the application model, a view model, a
 * preview panel docked as the document and a docked settings panel. WinForms menus and toolbar
 * items are kept in step with view-model button objects stored in each item's Tag. Model events
 * arrive through handlers that marshal onto the UI thread with RunInUIThread or
 * RunAsyncInUIThread, and most of them end in UpdateMenu refreshing the strips. A 100 ms timer
 * polls the selected camera for status and progress, and Windows device-change messages trigger a
 * camera rescan. Call order matters: the constructor wires the model, the Load handler restores
 * geometry, the Shown handler docks panels and starts auto-connect, and the FormClosed handler
 * persists settings.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using RenreVia.Base;
using WeifenLuo.WinFormsUI.Docking;
using Application = System.Windows.Forms.Application;
using Cursor = System.Windows.Forms.Cursor;
using Screen = System.Windows.Forms.Screen;
using Timer = System.Windows.Forms.Timer;

namespace RenreVia.UI
{
    /// <summary>
    /// Implements IMessageFilter so mouse-wheel messages can be redirected before normal dispatch,
    /// and IEnablableWindow so model code can enable or disable the whole window.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RenreViaForm : Form, IMessageFilter, Models.IEnablableWindow
    {
        /// <summary>
        /// Created once and reused for the form's lifetime; a user close only hides it, so the Help
        /// menu can show the same instance again.
        /// </summary>
        private readonly LogForm _logForm;
        /// <summary>
        /// Docked as the only document pane; its VideoRectChanged event feeds the night-mode
        /// backing form's black rectangle.
        /// </summary>
        private readonly PreviewPanel _previewWindow;
        /// <summary>
        /// In night mode this form becomes owned by the backing form and drops to 30% opacity;
        /// ResizeBackingForm keeps the two windows on the same bounds.
        /// </summary>
        private readonly NightModeBackingForm _backingForm = new NightModeBackingForm();
        /// <summary>
        /// Started from the Shown handler only when the entry assembly is this assembly, and also
        /// driven directly by Check for Updates.
        /// </summary>
        private readonly SparkleUpdater _sparkle = new SparkleUpdater();
        /// <summary>
        /// Returned by the Camera property when nothing is selected, so handlers can call camera
        /// members without null checks.
        /// </summary>
        private readonly Models.ICamera _nullCamera = new NullCamera();
        /// <summary>
        /// Docked settings panel; set to null in the FormClosed handler without being disposed, so
        /// code that runs after close must not rely on it.
        /// </summary>
        private WPFControlForm _controlForm;
        /// <summary>
        /// Created in the Shown handler, so it is null before then; SelectedTransformChanged checks
        /// for that before hosting a transform's UI in it.
        /// </summary>
        private TransformHostForm _thf;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why _timer_Tick
        /// marshals its work onto the UI thread.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Handle returned by RegisterDeviceNotification; it stays zero if registration gives
        /// nothing back and is released in the FormClosed handler only when non-zero.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        private IntPtr _notifcationToken = IntPtr.Zero;

        /// <summary>
        /// Re-entrancy guard for the Devices menu rebuild; set only for the duration of
        /// devicesToolStripMenuItem_DropDownOpening.
        /// </summary>
        private bool _updatingDevices = false;
        /// <summary>
        /// Windows device-change message and the two wParam codes WndProc reacts to; any other
        /// wParam value of WM_DEVICECHANGE is ignored.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVALCOMPLETE = 0x8004;
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Wired to this form through two dependency-property change callbacks: MenusEnabled gates
        /// both strips and Enabled gates the whole window.
        /// </summary>
        private readonly ViewModels.RenreViaViewModel _viewModel;
        /// <summary>
        /// Window bounds and state captured on entering full screen, restored on leaving it;
        /// _fullScreen tells the mouse handlers whether auto-showing the strips applies.
        /// </summary>
        private Rectangle _bounds;
        private FormWindowState _oldState;
        private bool _fullScreen;

        /// <summary>
        /// Non-null only while the settings dialog is open, so SetNightMode can bring it back in
        /// front after raising this form.
        /// </summary>
        private UI.SettingsUI.SettingsWindow _settingsWindow = null;

        public Models.Application Model { get; }

        private IContainer components;

        /// <summary>
        /// Designer-created controls. Most toolbar and menu items receive a view-model object in
        /// Tag from the constructor, and UpdateToolStripItems reads that Tag to copy Enabled and
        /// Checked onto the item.
        /// </summary>
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        public ToolStripMenuItem devicesToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripSeparator exitToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem1;
        private ToolStripMenuItem captureToolStripMenuItem;
        private ToolStripMenuItem startCaptureToolStripMenuItem;
        private ToolStripMenuItem stopCaptureToolStripMenuItem;
        private ToolStripSeparator xToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripSeparator xToolStripMenuItem1;
        private ToolTip toolTip1;
        private ToolStripMenuItem showLogToolStripMenuItem;
        private ToolStripStatusLabel lblStatus;
        private ToolStripStatusLabel lblPad;
        private ToolStripSeparator separator1;

        private ToolStripStatusLabel lblProgress;
        private ToolStripProgressBar tsProgress;
        private Timer timer1;
        private ToolStripProgressBar toolStripProgressBarFramePos;
        private ToolStripStatusLabel toolStripStatusLabelFrame;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem showConsoleToolStripMenuItem;
        private ToolStripMenuItem fullScreenToolStripMenuItem;
        private ToolStripMenuItem scriptingToolStripMenuItem;
        private ToolStripMenuItem renreViaSettingsToolStripMenuItem;
        private ToolStripMenuItem deleteLastCaptureToolStripMenuItem;
        private ToolStripMenuItem openCaptureFolderToolStripMenuItem;
        private ToolStripMenuItem runScriptToolStripMenuItem;
        private readonly PythonScripting _python;
        private ToolStripStatusLabel toolStripFrameStatusText;
        /// <summary>
        /// Last settings-panel width taken as a deliberate user choice; UpdateControlDockFractions
        /// and the Shown handler turn it into dock fractions of the main window width.
        /// </summary>
        private int _controlFormWidth;
        private ToolStripMenuItem reportABugToolStripMenuItem;
        private Panel panel1;
        private WPFHostControl wpfHostControl1;
        private DockPanel dockPanel1;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton toolStripDropDownButtonFocusScore;
        private ToolStripButton toolStripButtonHistogam;
        private ToolStripComboBox toolStripComboBoxZoom;
        private ToolStripLabel toolStripLabel2;
        private ToolStripSplitButton toolStripSplitReticuleButton;
        private ToolStripButton toolStripButtonSelectionArea;
        private ToolStripComboBox toolStripComboPreviewFilter;
        private ToolStripLabel toolStripLabel3;
        private ToolStripComboBox toolStripComboBoxObjectName;
        private ToolStripLabel toolStripLabel1;
        private ToolStripButton toolStripButtonLiveStack;
        private ToolStripButton toolStripButtonSnapshot;
        private ToolStripButton toolStripButtonPause;
        private ToolStripButton toolStripButtonStop;
        private ToolStripButton toolStripButtonStart;
        private ToolStripSplitButton toolStripQuickCaptureButton;
        private ToolStripMenuItem captureDarkToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem liveStackToolStripMenuItem;
        private ToolStripMenuItem polarAlignToolStripMenuItem;
        private ToolStripMenuItem viewHelpToolStripMenuItem;
        private ToolStripSeparator aToolStripMenuItem1;
        private ToolStripSeparator aToolStripMenuItem;
        private ToolStripMenuItem supportForumToolStripMenuItem;
        /// <summary>
        /// Read once in the Shown handler; when true the about window is shown modally in startup
        /// mode before docking continues.
        /// </summary>
        public bool ShowSplash { get; set; }

        public RenreViaForm()
        {
            // Tracer start and end bracket the constructor, and Flush at the end pushes the trace
            // out before the window appears.
            Base.Utilities.Tracer.TraceStart(Base.Utilities.LogLevel.UIActivity);
            // The model comes first because every object built below takes it.
            Model = new Models.Application(this);
            _controlForm = new WPFControlForm(Model);
            // First make view model so we can monitor when menus enabled
            _viewModel = new ViewModels.RenreViaViewModel(Model);
            // Track when the view model gets disabled so we can enable/disable the main window
            DependencyPropertyDescriptor.FromName("MenusEnabled", typeof(ViewModels.RenreViaViewModel), typeof(ViewModels.RenreViaViewModel))
                .AddValueChanged(_viewModel,OnViewModelMenusEnabledChanged);
            // Both callbacks fire on value changes only; the form does not read the initial values
            // here.
            DependencyPropertyDescriptor.FromName("Enabled", typeof(ViewModels.RenreViaViewModel), typeof(ViewModels.RenreViaViewModel))
                .AddValueChanged(_viewModel,OnViewModelEnabledChanged);

            // The preview panel receives the view model's zoom list, so the view model has to
            // exist before it.
            _previewWindow = new PreviewPanel(Model,_viewModel.Zooms);
            _previewWindow.MouseFormActivated += PreviewWindowOnMouseFormActivated;
            // _resizing stays true while the user drags the main window's border, so
            // OnControlFormOnSizeChanged does not record panel widths produced by that drag.
            this.ResizeBegin += (object sender, EventArgs args) =>
            {
                _resizing = true;
            };
            this.ResizeEnd += (object sender, EventArgs args) =>
            {
                _resizing = false;
            };
            // A saved width of -1 means no width was ever stored, so the designer width is kept.
            if (Properties.Settings.Default.SettingsPanelWidth != -1)
            {
                _controlForm.Width = Properties.Settings.Default.SettingsPanelWidth;
            }
            // The SizeChanged handler is attached after restoring the saved width, so the restore
            // itself is not processed by it.
            _controlForm.SizeChanged += OnControlFormOnSizeChanged;
            _controlFormWidth = _controlForm.Width;
            _python = new PythonScripting(Model);
            // Whether Alt is held at startup is passed to Model.Initialize as its final argument.
            Model.Initialize(_previewWindow, _controlForm,
                (ModifierKeys & Keys.Alt) == Keys.Alt);
            HookModelEvents();
            // Restricts the preview panel to the document area; it cannot be floated or docked to
            // a side.
            _previewWindow.DockAreas = DockAreas.Document;
            // Designer controls exist only from here on; every Tag binding below depends on them.
            InitializeComponent();
            // Needs toolStripQuickCaptureButton, so it must follow InitializeComponent.
            AddQuickCaptureOptions();
            _notificationViewModel = new NotificationViewModel();
            // Overrides the designer's TrackHeight = false for the notification host.
            wpfHostControl1.TrackHeight = true;
            wpfHostControl1.SetControl(new NotificationControl()
            {
                DataContext = _notificationViewModel
            });

            // From now on PreFilterMessage sees every message of this thread's message loop before
            // it is dispatched.
            Application.AddMessageFilter(this);

            // Each Tag holds the view-model object whose Enabled and Checked state the item
            // mirrors; click handlers cast the Tag back to act on it. Several items share one
            // object, for example StartCaptureButton backs the Capture menu item, the Start
            // toolbar button and the Quick Capture split button, so they always enable together.
            toolStripButtonHistogam.Tag = _viewModel.HistogramButton;
            toolStripButtonLiveStack.Tag = _viewModel.LiveStackButton;
            liveStackToolStripMenuItem.Tag = _viewModel.LiveStackButton;
            polarAlignToolStripMenuItem.Tag = _viewModel.PolarAlignButton;
            captureDarkToolStripMenuItem.Tag = _viewModel.CaptureDarkButton;
            // The view model calls back into this form for the dark-frame prompt, since it needs
            // dialogs owned by this window.
            _viewModel.AskDarkFrameCount = AskDarkFrameCount;
            toolStripComboPreviewFilter.Tag = _viewModel.TransformsDropDown;
            // Item-list changes in the transforms or target lists trigger a queued UpdateMenu,
            // which rebuilds the combo items when their names differ.
            _viewModel.TransformsDropDown.ItemsCollectionChanged += ToolbarItemCollectionChanged;
            stopCaptureToolStripMenuItem.Tag = _viewModel.StopCaptureButton;
            toolStripButtonStop.Tag = _viewModel.StopCaptureButton;
            toolStripButtonPause.Tag = _viewModel.PauseCaptureButton;
            startCaptureToolStripMenuItem.Tag = _viewModel.StartCaptureButton;
            toolStripButtonStart.Tag = _viewModel.StartCaptureButton;
            toolStripButtonSnapshot.Tag = _viewModel.SnapshotButton;
            toolStripButtonSelectionArea.Tag = _viewModel.SelectionAreaButton;
            toolStripComboBoxObjectName.Tag = _viewModel.PresetTargets;
            _viewModel.PresetTargets.ItemsCollectionChanged += ToolbarItemCollectionChanged;
            toolStripComboBoxZoom.Tag = _viewModel.Zooms;
            toolStripQuickCaptureButton.Tag = _viewModel.StartCaptureButton;
            _viewModel.Zooms.SelectionChanged += Zooms_SelectionChanged;

            toolStripDropDownButtonFocusScore.Tag = _viewModel.FocusScoresModel;

            // Reading Handle inside this call creates the window handle if it does not exist yet,
            // so device notifications are tied to this window from the start.
            RegisterForDeviceChanges();
            _logForm = new LogForm();
            _logForm.FormClosing += LogFormOnFormClosing;
            // If shift is held down on app start, show the log
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                _logForm.Show(this);
                showLogToolStripMenuItem.Checked = true;
            }

            // Pop out the preview window
            _previewWindow.Show(dockPanel1);
            Base.Utilities.Tracer.TraceEnd(Base.Utilities.LogLevel.UIActivity);
            Base.Utilities.Tracer.Flush();
        }

        /// <summary>
        /// When the settings panel floats, activating the preview by mouse hands focus back to the
        /// floating panel; docked states leave focus where it is.
        /// </summary>
        private void PreviewWindowOnMouseFormActivated(object sender, EventArgs eventArgs)
        {
            if (_controlForm.DockState == DockState.Float)
            {
                _controlForm.Focus();
            }
        }

        /// <summary>
        /// Records the settings-panel width only for deliberate changes: wider than 20 px, not
        /// during a main-window border drag, not during UpdateControlDockFractions, and with the
        /// window state unchanged since the last main SizeChanged. It then copies the active side's
        /// dock portion to the opposite side, so moving the panel to the other edge keeps its size;
        /// for example DockRight with DockRightPortion 0.25 sets DockLeftPortion to 0.25.
        /// </summary>
        private void OnControlFormOnSizeChanged(object sender, EventArgs args)
        {
            // Only remember width if resized as deliberate action by user
            if (_controlForm.Width > 20 && !_resizing && !_updatingFractions && _lastWindowState == WindowState)
            {
                _controlFormWidth = _controlForm.Width;
            }
            // The undocked width was changed, update the control fractions
            switch (_controlForm.DockState)
            {
                case DockState.Unknown:
                case DockState.Hidden:
                case DockState.Document:
                case DockState.Float:
                    break;
                case DockState.DockRightAutoHide:
                case DockState.DockRight:
                    dockPanel1.DockLeftPortion = dockPanel1.DockRightPortion;
                    break;
                case DockState.DockLeftAutoHide:
                case DockState.DockLeft:
                    dockPanel1.DockRightPortion = dockPanel1.DockLeftPortion;
                    break;
            }
        }

        /// <summary>
        /// Builds the Quick Capture drop-down: seven frame counts, then seven durations. Tags use a
        /// number plus one suffix, "500f" for frames and "90s" for seconds, which QuickCapture
        /// parses.
        /// </summary>
        private void AddQuickCaptureOptions()
        {
            // Add in the frames options
            foreach (var frames in new[] { 100, 200, 500, 1000, 2000, 3000, 5000 })
            {
                var ti = new ToolStripMenuItem()
                {
                    Tag = string.Format("{0}f", frames),
                    Text = string.Format("{0} Frames", frames)
                };
                ti.Click += QuickCaptureItemOnClick;
                toolStripQuickCaptureButton.DropDownItems.Add(ti);
            }

            // Add the time options
            foreach (var seconds in new[] { 10, 20, 30, 60, 90, 120, 180 })
            {
                var ti = new ToolStripMenuItem()
                {
                    Tag = string.Format("{0}s", seconds),
                    Text = string.Format("{0} Seconds", seconds)
                };
                ti.Click += QuickCaptureItemOnClick;
                toolStripQuickCaptureButton.DropDownItems.Add(ti);
            }

            // Checks only the item whose tag equals the saved QuickCapture setting at startup; an
            // unknown saved value leaves every item unchecked.
            foreach (ToolStripMenuItem item in toolStripQuickCaptureButton.DropDownItems)
            {
                if ((string)item.Tag == Properties.Settings.Default.QuickCapture)
                {
                    item.Checked = true;
                }
            }
        }

        /// <summary>
        /// Saves the chosen option before starting, so the split button's main click repeats this
        /// choice later.
        /// </summary>
        private void QuickCaptureItemOnClick(object sender, EventArgs eventArgs)
        {
            var tsi = (ToolStripMenuItem) sender;
            Properties.Settings.Default.QuickCapture = (string) tsi.Tag;
            Properties.Settings.Default.Save();
            QuickCapture();
        }

        /// <summary>
        /// Parses the saved option and starts an unattended capture. "500f" gives isFrames true and
        /// value 500; "90s" gives false and 90; any suffix other than "f" counts as seconds. The
        /// setting must be digits followed by exactly one suffix character, or int.Parse throws.
        /// </summary>
        private void QuickCapture()
        {
            var quickCap = Properties.Settings.Default.QuickCapture;
            var isFrames = quickCap.EndsWith("f");
            var value = int.Parse(quickCap.Substring(0, quickCap.Length - 1));
            // When preparation fails, an error notification is shown and no capture configuration
            // is touched.
            if (!Camera.PrepareToCapture())
            {
                ShowNotification(new Base.NotificationMessage("Cannot start capture.",
                    Base.NotificationStatus.Error, true, 60));
                return;
            }
            // A fresh configuration replaces whatever the camera held, including any sequence
            // settings from the capture dialog.
            Camera.CaptureConfig = new CaptureLimitConfiguration();
            Camera.CaptureConfig.CaptureLimitType = isFrames ? CaptureLimitType.FrameLimited : CaptureLimitType.TimeLimited;
            Camera.CaptureConfig.CaptureLimitValue = value;
            Camera.RunCapture();
            var unit = isFrames ? "frames" : "seconds";
            ShowNotification(new Base.NotificationMessage(
                $"Quick Capture started for {value} {unit}. Use the Quick Capture drop down to choose from different quick capture options.",
                Base.NotificationStatus.Information, true,30));
        }

        /// <summary>
        /// Capture > Capture Dark asks through the message box and then the capture-length dialog;
        /// only a frame-limited choice gives a number of frames.
        /// </summary>
        private int? AskDarkFrameCount()
        {
            // Cancelling the first message box returns null before any capture dialog appears.
            if (Model.ShowMessageBox("Cover the telescope so that no light reaches the camera, then choose how many dark frames to take.",
                    null, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK)
                return null;
            // The capture-length form is used modally here and disposed by the using block; the
            // camera is passed via an as-cast to Models.Camera.
            using (var scf = new StartCaptureForm(Camera as Models.Camera))
            {
                if (scf.ShowDialog(this) != DialogResult.OK || scf.Configuration.CaptureLimitType != CaptureLimitType.FrameLimited)
                    return null;
                return scf.Configuration.CaptureLimitValue;
            }
        }

        /// <summary>
        /// Hides the log form and unchecks its menu item on every close, but cancels only
        /// user-initiated closes, so shutdown and other close reasons still close it.
        /// </summary>
        private void LogFormOnFormClosing(object sender, FormClosingEventArgs formClosingEventArgs)
        {
            // Closing the form just hides it
            _logForm.Hide();
            showLogToolStripMenuItem.Checked = false;
            if (formClosingEventArgs.CloseReason == CloseReason.UserClosing)
                formClosingEventArgs.Cancel = true;
        }

        /// <summary>
        /// Uses the blocking Invoke, so the event raiser waits until the menus are refreshed.
        /// </summary>
        private void Zooms_SelectionChanged(object sender, Models.SelectionChangedEventArgs<string> e)
        {
            RunInUIThread(UpdateMenu);
        }

        /// <summary>
        /// Queues the refresh when raised off the UI thread, so the raiser of the collection change
        /// is not blocked.
        /// </summary>
        private void ToolbarItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RunAsyncInUIThread(UpdateMenu);
        }

        /// <summary>
        /// Both strips follow MenusEnabled together; the window itself stays enabled.
        /// </summary>
        private void OnViewModelMenusEnabledChanged(object sender,EventArgs args)
        {
            menuStrip1.Enabled = _viewModel.MenusEnabled;
            toolStrip1.Enabled = _viewModel.MenusEnabled;
        }

        private void OnViewModelEnabledChanged(object sender, EventArgs args)
        {
            this.Enabled = _viewModel.Enabled;
        }

        /// <summary>
        /// Subscribes the form to model events; each handler marshals onto the UI thread before
        /// touching controls.
        /// </summary>
        private void HookModelEvents()
        {
            Model.OnCaptureEvent += _impl_OnCaptureEvent;
            Model.CaptureStarting += ModelOnCaptureStarting;
            Model.Transforms.SelectedTransformChanged += TransformsSelectedTransformChanged;
            Model.Reticules.SelectedReticuleChanged += ReticulesOnSelectedReticuleChanged;
            Model.Settings.PropertyChanged += SettingsOnSettingChanged;
            Model.SelectedCameraChanged += _model_SelectedCameraChanged;
            Model.Notification += ModelOnNotification;
        }

        private void ModelOnNotification(object sender, Base.NotificationEventArgs notificationEventArgs)
        {
            ShowNotification(notificationEventArgs.Message);
        }

        /// <summary>
        /// Queued onto the UI thread; when already on it, the message is displayed immediately.
        /// </summary>
        private void ShowNotification(Base.NotificationMessage message)
        {
            RunAsyncInUIThread(() => _notificationViewModel.DisplayMessage(message));
        }

        /// <summary>
        /// Synchronously updates the status text and device checks. Only the new selection's name
        /// is shown; a null selection leaves the status text unchanged. Items are matched by
        /// reference equality between Tag and the selected camera.
        /// </summary>
        private void _model_SelectedCameraChanged(object sender, Models.SelectionChangedEventArgs<Models.Camera> e)
        {
            RunInUIThread(() =>
            {
                if (e.NewSelection != null)
                {
                    lblStatus.Text = "Opening Camera - " + e.NewSelection.DeviceName;
                }
                foreach (var menu in devicesToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>())
                {
                    menu.Checked = false;
                }
                var tsi = devicesToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>()
                    .FirstOrDefault(x => x.Tag == e.NewSelection);
                if (tsi != null)
                    tsi.Checked = true;
            });
        }

        /// <summary>
        /// Restores the saved location, size and maximized state only when the saved rectangle fits
        /// on a screen; otherwise the designer default of a maximized window stays.
        /// </summary>
        private void RenreViaForm_Load(object sender, EventArgs e)
        {
            Base.Utilities.Tracer.TraceStart(Base.Utilities.LogLevel.UIActivity);
            // Restore window location
            if (IsOnScreen(new Rectangle(Properties.Settings.Default.StartLocation,
                    Properties.Settings.Default.DefaultSize)))
            {
                Location = Properties.Settings.Default.StartLocation;
                Size = Properties.Settings.Default.DefaultSize;
                WindowState = Properties.Settings.Default.StartMaximized
                    ? FormWindowState.Maximized
                    : FormWindowState.Normal;
            }
            Base.Utilities.Tracer.TraceEnd(Base.Utilities.LogLevel.UIActivity);
            Base.Utilities.Tracer.Flush();
        }

        /// <summary>
        /// Requires the whole rectangle inside one screen's working area; a window straddling two
        /// monitors, or overlapping a taskbar, counts as off screen.
        /// </summary>
        private static bool IsOnScreen(Rectangle r)
        {
            return Screen.AllScreens.Any(s => s.WorkingArea.Contains(r));
        }

        /// <summary>
        /// Startup sequence after the window first appears. Night mode is applied first, then the
        /// modal splash and tips windows block until dismissed. After that come the updater, the
        /// expiry check, docking of the settings panel, startup scripts, and either a deferred
        /// auto-connect or a background camera enumeration. Holding Ctrl skips both scripts and
        /// auto-connect.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void RenreVia_Shown(object sender, EventArgs e)
        {
            Base.Utilities.Tracer.TraceStart(Base.Utilities.LogLevel.UIActivity);
            if (Properties.Settings.Default.NightMode)
            {
                SetNightMode();
            }
            if (ShowSplash)
            {
                ShowAboutWindow(true);
            }
            if (Properties.Settings.Default.ShowTipsAtStartup)
            {
                ShowTipsWindow();
            }
            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Splash and tips done");
            // Exceptions from starting the updater are traced and swallowed, so startup continues.
            try
            {
                // If we are loading from a DLL rather than an exe, disable updates
                if (System.Reflection.Assembly.GetEntryAssembly() == System.Reflection.Assembly.GetExecutingAssembly())
                    _sparkle.Start();
            }
            catch(Exception ex)
            {
                Base.Utilities.Tracer.TraceException("Starting sparkle updater",ex);
            }
            CheckForTimeBomb();

            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Sparkle updated started");
            // The transform host is created here, so transform selections raised before Shown find
            // _thf null and only refresh the toolbar.
            _thf = new TransformHostForm();
            _thf.Closing += ThfOnClosing;
            
            // Converts the remembered panel width into a fraction of the window width with a floor
            // of 0.15; for example 300 / 1600 gives 0.1875, while 200 / 1600 gives 0.125, which
            // becomes 0.15.
            dockPanel1.DockRightPortion = Math.Max(0.15,_controlFormWidth * 1.0 / Width);
            dockPanel1.DockLeftPortion = Math.Max(0.15, _controlFormWidth * 1.0 / Width);
            
            // Dock the viewer
            _controlForm.AutoHidePortion = CalculateControlAutoHidePortion();
            // The dock-state handler is attached after Show, so the initial docking does not run
            // ResizeBackingForm or relocation.
            _controlForm.Show(dockPanel1);
            _controlForm.DockStateChanged += _controlForm_DockStateChanged;
            if (Properties.Settings.Default.SettingsPanelAutoSlide)
            {
                _controlForm.DockState = DockState.DockRightAutoHide;
            }
            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Docking setup");
            if ((ModifierKeys & Keys.Control) != Keys.Control)
            {
                _python.RunStartupScripts();
                Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Startup scripts (if any) run");
            }
            // Auto-connect needs ClosedCleanly; it is set false just below and set true again only
            // by SaveDefaultSettings on close, so a run that did not close through it disables
            // auto-connect next time.
            if ((ModifierKeys & Keys.Control) != Keys.Control
                && Properties.Settings.Default.AutoConnect
                && Properties.Settings.Default.ClosedCleanly)
            {
                // Restore the last selected camera
                devicesToolStripMenuItem.Enabled = false;
                // A 1 ms one-shot timer defers InitializeFirstPreview until this handler returns
                // and the message loop runs; the Devices menu stays disabled until timer1_Tick
                // re-enables it.
                timer1.Interval = 1;
                timer1.Enabled = true;
                Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Timer set to activate last camera");
            }
            else
            {
                // Enumerate cameras in the background
                Utils.RunInThread(() => { Model.Cameras.Any(); }, "Precache cameras");
                Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Precache of device list kicked off");
            }
            Properties.Settings.Default.ClosedCleanly = false;
            Properties.Settings.Default.Save();
            UpdateMenu();
            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Menu updated");

            AddReticules();
            _previewWindow.VideoRectChanged += _previewWindow_VideoRectChanged;

            lblStatus.Text = Properties.Resources.RenreViaForm_RenreVia_Shown_Ready___no_camera_selected_;
            // Seeds the window-state comparison used by OnControlFormOnSizeChanged.
            _lastWindowState = this.WindowState;

            // Status polling starts only after everything above exists.
            SetupTimer();
            Base.Utilities.Tracer.TraceEnd(Base.Utilities.LogLevel.UIActivity);
            Base.Utilities.Tracer.Flush();
        }

        /// <summary>
        /// Modal; blocks the Shown handler until the user closes it.
        /// </summary>
        private void ShowTipsWindow()
        {
            var tipsWindow = new StartupTipsWindow();
            tipsWindow.ShowDialog(this);
        }

        /// <summary>
        /// Modal; fromStartup is true only when called from the Shown handler with ShowSplash set.
        /// </summary>
        private void ShowAboutWindow(bool fromStartup = false)
        {
            // This calls the newer WPF form
            var nvw = new NewVersionWindow(fromStartup);
            nvw.ShowDialog(this);
        }

        /// <summary>
        /// Delegates the expiry check to TimebombModel, passing this form.
        /// </summary>
        private void CheckForTimeBomb()
        {
            Models.TimebombModel.Check(this);
        }

        /// <summary>
        /// Shutdown order matters: the backing form is hidden and the poll timer stopped first,
        /// settings are saved while _controlForm still exists, the device notification is released,
        /// the model is closed, and then a full garbage collection with finalizers runs before the
        /// process continues.
        /// </summary>
        private void RenreVia_FormClosed(object sender, FormClosedEventArgs e)
        {
            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.Info, "Main window closed.");
            _backingForm?.Hide();
            _timer?.Stop();
            SaveDefaultSettings();
            if (_notifcationToken != IntPtr.Zero)
            {
                Base.NativeMethods.UnregisterDeviceNotification(_notifcationToken);
            }
            // Don't dispose _controlForm as it breaks some third party tabs
            // as a side effect!!
            Model?.DisposeOnClose();
            _controlForm = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Disposes designer components, the model and the updater; _controlForm is left
        /// undisposed.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "<Model>k__BackingField")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "components")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_sparkle")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_model")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                Model?.Dispose();
                _sparkle?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Disables itself first, so the auto-connect runs exactly once per Shown.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Trigger auto connect
            timer1.Enabled = false;
            lblStatus.Text = "Detecting cameras...";
            Model.InitializeFirstPreview();
            devicesToolStripMenuItem.Enabled = true;
            this.Focus();
        }

        /// <summary>
        /// Never null: falls back to _nullCamera whenever no camera is selected.
        /// </summary>
        private Models.ICamera Camera
        {
            get
            {
                if (Model.IsCameraSelected)
                {
                    return Model.SelectedCamera;
                }
                return _nullCamera;
            }
        }

        /// <summary>
        /// Blocks a background caller until the action has run on the UI thread; on the UI thread
        /// it runs inline.
        /// </summary>
        public void RunInUIThread(Action action)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// From another thread the action is queued and the call returns at once; on the UI thread
        /// it runs inline and synchronously.
        /// </summary>
        public void RunAsyncInUIThread(Action action)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Reads Checked from a toolbar button or menu item; any other item type throws
        /// ArgumentException.
        /// </summary>
        private static bool GetCheck(ToolStripItem tsi)
        {
            if (tsi is ToolStripButton tsb)
                return tsb.Checked;
            if (tsi is ToolStripMenuItem tsmi)
                return tsmi.Checked;
            throw new ArgumentException("tsi");
        }

        /// <summary>
        /// Writes Checked on toolbar buttons and menu items only when it differs; other item types
        /// are left unchanged. A change raises CheckedChanged, so for the selection-area button
        /// this also runs CommandButtonCheckChanged.
        /// </summary>
        private static void SetCheck(ToolStripItem tsi, bool b)
        {
            if (tsi is ToolStripButton tsb)
            {
                if (tsb.Checked != b)
                    tsb.Checked = b;
            }

            if (tsi is ToolStripMenuItem tsmi)
            {
                if (tsmi.Checked != b)
                    tsmi.Checked = b;
            }
        }

        /// <summary>
        /// Registers this window for device-interface arrival and removal broadcasts, which WndProc
        /// then receives as WM_DEVICECHANGE.
        /// </summary>
        private void RegisterForDeviceChanges()
        {
            var di = new Base.DEV_BROADCAST_DEVICEINTERFACE();

            // The structure must carry its own marshalled size for the native call to accept it.
            di.dbcc_size = Marshal.SizeOf(di);
            di.dbcc_devicetype = 0x05; // device interface class
            // Register to keep the handle https://msdn.microsoft.com/en-us/library/windows/desktop/aa363431(v=vs.85).aspx
            _notifcationToken = Base.NativeMethods.RegisterDeviceNotification(
                Handle,
                di,
                0x00000004); //DEVICE_NOTIFY_ALL_INTERFACE_CLASSES
        }

        /// <summary>
        /// Arrival and removal-complete events ask the model to rescan cameras; every message,
        /// handled or not, still goes to the base WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            //https://msdn.microsoft.com/en-us/library/windows/desktop/aa363480(v=vs.85).aspx
            // Detect changes to USB cameras
            switch (m.Msg)
            {
                case WM_DEVICECHANGE:
                    if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL
                        || m.WParam.ToInt32() == DBT_DEVICEREMOVALCOMPLETE)
                    {
                        // Trigger a recount
                        Model.RefreshCameras();
                    }
                    break;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Manual update check, owned by this window.
        /// </summary>
        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _sparkle.CheckUpdatesNow(this);
        }

        /// <summary>
        /// Shared by the transform toolbar buttons and menu items, which use CheckOnClick, so
        /// Checked has already toggled when Click fires. A newly checked item selects its filter;
        /// an unchecked one passes null, which clears the transform. The strips are then re-synced
        /// so other transform items lose their checks.
        /// </summary>
        private void TransformMenuButtonClick(object sender, EventArgs e)
        {
            var button = (ViewModels.TransformToolbarButtonViewModel)((ToolStripItem)sender).Tag;
            button.Checked = GetCheck((ToolStripItem)sender);
            Model.Transforms.SelectTransform(button.Checked ? button.FilterName : null);
            UpdateToolstrip();
        }

        /// <summary>
        /// Pushes the combo's selection into the view model only when it differs;
        /// UpdateToolStripItems writes the view model's selection back into the combo, and the
        /// comparison stops the two from driving each other repeatedly.
        /// </summary>
        private void ToolStripComboSelectedIndexChanged(object sender, EventArgs e)
        {
            var combo = (ToolStripComboBox) sender;
            var comboViewModel = ((ViewModels.ToolbarComboViewModel) combo.Tag);
            if(comboViewModel.SelectedItem != combo.SelectedItem as string)
                comboViewModel.SelectedItem = combo.SelectedItem as string;
        }

        /// <summary>
        /// Syncs both strips recursively, then reconciles custom buttons on the toolbar.
        /// </summary>
        private void UpdateToolstrip()
        {
            UpdateToolStripItems(toolStrip1.Items);
            UpdateToolStripItems(menuStrip1.Items);
            AddNewToolStripItems();
        }

        /// <summary>
        /// Custom buttons are matched to toolbar items by reference on Tag: missing ones are
        /// appended and stale ones removed. The removal loop iterates a snapshot list, because
        /// removing from Items while enumerating it would throw.
        /// </summary>
        private void AddNewToolStripItems()
        {
            // ViewModel stores a list of custom buttons, find any that don't already exist in the toolbar
            foreach (var item in Model.CustomButtons)
            {
                if(toolStrip1.Items.Cast<ToolStripItem>().All(x=>x.Tag != item))
                {
                    toolStrip1.Items.Add(CreateCustomButton(item));
                }
            }
            // Remove any items no longer in the custom button list
            foreach (var item in toolStrip1.Items.Cast<ToolStripItem>().Where(x => x.Tag is Models.CustomButton).ToList())
            {
                var btn = item.Tag as Models.CustomButton;
                if (!Model.CustomButtons.Contains(btn))
                {
                    toolStrip1.Items.Remove(item);
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private static ToolStripButton CreateCustomButton(Models.CustomButton button)
        {
            var tsi = new  ToolStripButton(button.Name, button.Image)
            {
                ToolTipText = button.ToolTipText,
                Tag = button
            };

            tsi.Click += CustomButtonOnClick;
            return tsi;
        }

        /// <summary>
        /// Does nothing when the sender is not a ToolStripButton or its Tag is not a CustomButton.
        /// </summary>
        private static void CustomButtonOnClick(object sender, EventArgs eventArgs)
        {
            if (sender is ToolStripButton tsb)
            {
                (tsb.Tag as Models.CustomButton)?.DoAction();
            }
        }

        /// <summary>
        /// Walks the item tree, iterating a snapshot of each collection. Items tagged with a
        /// ToolbarButtonViewModel get Enabled and Checked from it, drop-down children are visited
        /// recursively, and combos get their selection and, when names differ in content or order,
        /// their item list. Drop-down buttons tagged with a DropdownButtonViewModel are rebuilt.
        /// </summary>
        private void UpdateToolStripItems(ToolStripItemCollection toolStripItemCollection)
        {
            foreach (var item in toolStripItemCollection.OfType<ToolStripItem>().ToList())
            {
                var vmb = item.Tag as ViewModels.ToolbarButtonViewModel;
                if (vmb != null)
                {
                    if(vmb.Enabled != item.Enabled)
                        item.Enabled = vmb.Enabled;
                    SetCheck(item, vmb.Checked);
                }
                if(item is ToolStripDropDownItem)
                {
                    UpdateToolStripItems(((ToolStripDropDownItem) item).DropDownItems);
                }
                // The combo branch relies on ToolbarComboViewModel being reachable through the
                // ToolbarButtonViewModel cast above; a combo with any other Tag is left alone.
                if (item is ToolStripComboBox && vmb is ViewModels.ToolbarComboViewModel)
                {
                    var tscb = (ToolStripComboBox) item;
                    var vmcb = (ViewModels.ToolbarComboViewModel) vmb;
                    if (vmcb.SelectedItem != (string)tscb.SelectedItem)
                        tscb.SelectedItem = vmcb.SelectedItem;
                    if (!vmcb.Items.ToList().Select(x => x.Name).ToList()
                        .SequenceEqual(tscb.Items.Cast<string>().ToList()))
                        UpdateToolStripComboItems(tscb);
                }
                if (item is ToolStripDropDownButton && item.Tag is ViewModels.DropdownButtonViewModel)
                {
                    UpdateToolstripDropDownItems(item as ToolStripDropDownButton);
                }
            }
        }

        /// <summary>
        /// Marshals synchronously, so the raiser waits for the host window and strips to be
        /// updated.
        /// </summary>
        private void TransformsSelectedTransformChanged(object sender, Models.SelectedTransformChangedEventArgs selectedTransformChangedEventArgs)
        {
            RunInUIThread(() => SelectedTransformChanged(selectedTransformChangedEventArgs));
        }

        /// <summary>
        /// Hides any visible transform host, tracing rather than propagating a failure to hide. If
        /// the new transform has a UI control and the host exists, that control is placed in the
        /// host and docked at the bottom. The toolbar is refreshed either way, so check marks
        /// follow the selection.
        /// </summary>
        private void SelectedTransformChanged(Models.SelectedTransformChangedEventArgs selectedTransformChangedEventArgs)
        {
            if (_thf != null && _thf.Visible)
            {
                try
                {
                    _thf.Hide();
                }
                catch (Exception e)
                {
                    Base.Utilities.Tracer.TraceException("Trying to hide transform host window", e);
                }
            }

            var up = selectedTransformChangedEventArgs.NewTransform?.UIControl;
            if (up != null && _thf != null)
            {
                // Add and select
                _thf.SetControl(up);
                ShowBottomPanel(_thf);
            }

            UpdateToolstrip();
        }

        /// <summary>
        /// Docks the transform host along the bottom at its own height as a fraction of the dock
        /// panel, kept within 0.1 to 0.9. For example 200 / 800 gives 0.25, and 50 / 800 gives
        /// 0.0625, which is raised to 0.1. A new pane is created for the bottom dock state and
        /// docked below the default previous pane at that fraction before the host is shown.
        /// </summary>
        private void ShowBottomPanel(TransformHostForm thf)
        {
            var fraction = thf.Height*1.0/dockPanel1.Height;
            fraction = Math.Max(0.1, fraction);
            fraction = Math.Min(0.9, fraction);
            dockPanel1.DockBottomPortion = fraction;
            thf.DockPanel = dockPanel1;
            dockPanel1.UpdateDockWindowZOrder(DockStyle.Bottom, false);
            var pane = dockPanel1.DockPaneFactory.CreateDockPane(thf, DockState.DockBottom, false);
            var dockContainer = dockPanel1.DockWindows[DockState.DockBottom];
            var prevPane = dockContainer.NestedPanes.GetDefaultPreviousPane(pane);
            pane.DockTo(dockContainer, prevPane, DockAlignment.Bottom, fraction);
            thf.Show();
        }

        /// <summary>
        /// Rebuilds a drop-down's items only when their texts differ from the view model's filter
        /// names, taking only TransformToolbarButtonViewModel entries. The previously checked item
        /// is re-checked by matching text, so a check survives a rebuild if its name survives.
        /// </summary>
        private void UpdateToolstripDropDownItems(ToolStripDropDownButton dropDownButton)
        {
            var viewModel = (ViewModels.DropdownButtonViewModel) dropDownButton.Tag;
            var oldItems = dropDownButton.DropDownItems.OfType<ToolStripItem>().Select(x => x.Text).ToList();
            var newItems = viewModel.Items.OfType<ViewModels.TransformToolbarButtonViewModel>().Select(x=>x.FilterName).ToList();
            if (oldItems.SequenceEqual(newItems))
            {
                return;
            }
            // Something in the list has changed, clear down and refresh
            var checkedItem = dropDownButton.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(x => x.Checked);

            dropDownButton.DropDownItems.Clear();
            dropDownButton.DropDownItems.AddRange(
                viewModel.Items.OfType<ViewModels.TransformToolbarButtonViewModel>().Select(x =>
                {
                    var tsi = new ToolStripMenuItem()
                    {
                        CheckOnClick = true,
                        Tag = x,
                        Text = x.FilterName
                    };
                    tsi.Click += this.TransformMenuButtonClick;
                    if (tsi.Text == checkedItem?.Text)
                        tsi.Checked = true;
                    return (ToolStripItem) tsi;
                }).ToArray());
        }

        /// <summary>
        /// Replaces a combo's items with the view model's names. If something was selected before,
        /// index 0 is selected first and the old text is then reselected if still present. For
        /// example, B selected in A, B, C: a new list C, B reselects B, while C, D leaves C. With
        /// nothing selected before, the combo stays unselected.
        /// </summary>
        private static void UpdateToolStripComboItems(ToolStripComboBox toolStripComboBox)
        {
            var vmcb = (ViewModels.ToolbarComboViewModel) toolStripComboBox.Tag;
            var selIndex = toolStripComboBox.SelectedItem as string;
            var hadItemSelected = toolStripComboBox.SelectedIndex > -1;
            toolStripComboBox.Items.Clear();
            toolStripComboBox.Items.AddRange(vmcb.Items.Select(x=>(object)x.Name).ToArray());
            if (hadItemSelected)
            {
                if(toolStripComboBox.Items.Count > 0)
                    toolStripComboBox.SelectedIndex = 0;
                if (!string.IsNullOrEmpty(selIndex) && toolStripComboBox.Items.OfType<string>().Contains(selIndex))
                    toolStripComboBox.SelectedItem = selIndex;
            }
        }

        /// <summary>
        /// Closing the transform host clears the model's selected transform.
        /// </summary>
        private void ThfOnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            Model.Transforms.SelectedTransform = null;
        }

        /// <summary>
        /// Dispatches capture events on the UI thread and ends every event with UpdateMenu.
        /// </summary>
        private void _impl_OnCaptureEvent(object sender, Base.Interfaces.CaptureEventArgs e)
        {
            // The capture event is raised on a background thread. The UI updates
            // from here need to be done on the UI thread.

            if (InvokeRequired)
            {
                // Don't wait on progress updates
                if (e.CaptureEvent == Base.Interfaces.CaptureEvents.DataProgress)
                {
                    // We get tons of progress ticks from FITS file capture!
                    // We need to handle these asynchronously and let RenreVia wait for the
                    // messages to get processed otherwise the app will run out of memory!
                    BeginInvoke(new EventHandler<Base.Interfaces.CaptureEventArgs>(_impl_OnCaptureEvent), sender, e);
                }
                else
                    Invoke(new EventHandler<Base.Interfaces.CaptureEventArgs>(_impl_OnCaptureEvent), sender, e);
                // The marshalled call comes back into this method on the UI thread, where
                // InvokeRequired is false and the switch runs.
                return;
            }

            switch (e.CaptureEvent)
            {
                case Base.Interfaces.CaptureEvents.StopPreview:
                    OnStopPreview();
                    break;
                case Base.Interfaces.CaptureEvents.CaptureStopped:
                    OnStopCapture();
                    break;
                case Base.Interfaces.CaptureEvents.StartPreview:
                    PopulateOptionsMenu();
                    // Passes a null message to the notification view model when preview starts.
                    ShowNotification(null);
                    break;
            }

            UpdateMenu();
        }

        /// <summary>
        /// Hides progress after a capture stops. If the sequence has more captures, the
        /// wait-and-prompt step is queued with BeginInvoke on the UI thread after this event
        /// finishes; otherwise the window is re-enabled.
        /// </summary>
        private void OnStopCapture()
        {
            HideProgress();
            if (Camera.MoreInSequence())
            {
                // Do this slightly later so RenreVia has a chance to close the file properly
                BeginInvoke(new ThreadStart(WaitForNextCaptureInSequence));
            }
            else
            {
                Enabled = true;
            }
            Invalidate();
        }

        /// <summary>
        /// Shows progress when the starting capture supplies progress information; without it,
        /// progress is hidden and the window re-enabled.
        /// </summary>
        private void ModelOnCaptureStarting(object sender, Models.CaptureStartingEventArgs captureStartingEventArgs)
        {
            RunInUIThread(() =>
            {
                var info = captureStartingEventArgs.ProgressInfo;
                if (info != null)
                {
                    ShowProgress(info);
                }
                else
                {
                    HideProgress();
                    Enabled = true;
                }
            });
        }

        private void ReticulesOnSelectedReticuleChanged(object sender, EventArgs eventArgs)
        {
            // Synchronous, so check marks are updated before the raiser continues.
            RunInUIThread(UpdateReticuleChecks);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void AddReticules()
        {
            foreach (var reticule in Model.Reticules)
            {
                var tsi = new ToolStripMenuItem()
                {
                    Text = reticule.Name,
                    Tag = reticule,
                    Checked = reticule == Model.Reticules.SelectedReticule
                };
                tsi.Click += tsi_Click;
                toolStripSplitReticuleButton.DropDownItems.Add(tsi);
            }
        }

        void tsi_Click(object sender, EventArgs e)
        {
            // Selection goes through the model; the menu checks are updated from its
            // SelectedReticuleChanged event, not here.
            Model.Reticules.SelectedReticule = ((ToolStripMenuItem)sender).Tag as Reticules.IReticuleDrawer;
        }

        /// <summary>
        /// Every drop-down item here comes from AddReticules, so the ToolStripMenuItem cast in the
        /// loop holds; checks are set by reference comparison.
        /// </summary>
        private void UpdateReticuleChecks()
        {
            foreach (ToolStripMenuItem tsi in toolStripSplitReticuleButton.DropDownItems)
            {
                tsi.Checked = (tsi.Tag == Model.Reticules.SelectedReticule);
            }
        }

        /// <summary>
        /// The split button's main part cycles reticules in order and wraps; with three reticules
        /// and index 2 selected, (2 + 1) % 3 gives 0.
        /// </summary>
        private void toolStripSplitReticuleButton_ButtonClick(object sender, EventArgs e)
        {
            var currentIndex = Model.Reticules.IndexOf(Model.Reticules.SelectedReticule);
            currentIndex = (currentIndex + 1) % Model.Reticules.Count();
            Model.Reticules.SelectedReticule = Model.Reticules.ElementAt(currentIndex);
        }

        private void showConsoleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _python.ShowConsole();
        }

        private void runScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _python.BrowseAndRunScript();
        }

        /// <summary>
        /// Re-aligns the backing form and reticule at once, and flags OnTimer to relocate the
        /// reticule once more on its next tick.
        /// </summary>
        private void _controlForm_DockStateChanged(object sender, EventArgs e)
        {
            ResizeBackingForm();
            _previewWindow.RelocateReticule();
            _relocateRequired = true;
        }

        private void _previewWindow_VideoRectChanged(object sender, PreviewPanel.VideoRectChangedEventArgs e)
        {
            // The backing form receives the preview's video rectangle in the event's coordinates.
            _backingForm.SetBlackRect(new Rectangle(e.Location, e.Size));
        }

        /// <summary>
        /// Realigns the backing form, then recomputes the auto-hide portion and side dock
        /// fractions. Failures are traced at Info level and otherwise ignored. _lastWindowState is
        /// updated last, so a panel resize caused by maximizing or restoring still sees the old
        /// state and is not recorded as a user width.
        /// </summary>
        private void RenreViaForm_SizeChanged(object sender, EventArgs e)
        {
            ResizeBackingForm();
            if(_controlForm!=null && Width > 0)
            {
                try
                {
                    _controlForm.AutoHidePortion = CalculateControlAutoHidePortion();
                    UpdateControlDockFractions();
                }
                catch (Exception)
                {
                    Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.Info, "Failed to set auto hide portion width to " + CalculateControlAutoHidePortion());
                }
            }
            _lastWindowState = WindowState;
        }

        /// <summary>
        /// Turns the remembered panel width into the active side's dock fraction; for example 320 /
        /// 1600 gives 0.2. Auto-hide and floating states are left alone. _updatingFractions keeps
        /// OnControlFormOnSizeChanged from recording the resulting width, and any exception is
        /// swallowed with the flag still cleared.
        /// </summary>
        private void UpdateControlDockFractions()
        {
            if (_controlForm == null)
                return;
            try
            {
                _updatingFractions = true;
                if (_controlForm.DockState == DockState.DockRight)
                    dockPanel1.DockRightPortion = _controlFormWidth * 1.0 / Width;
                else if (_controlForm.DockState == DockState.DockLeft)
                    dockPanel1.DockLeftPortion = _controlFormWidth * 1.0 / Width;
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _updatingFractions = false;
            }
        }
        
        /// <summary>
        /// Panel width over the window width minus 50, clamped to 0.1..0.9. For example 300 / (1650
        /// - 50) gives 0.1875, and any window 50 px wide or less returns 0.9.
        /// </summary>
        private double CalculateControlAutoHidePortion()
        {
            if (Width <= 50)
            {
                return 0.9;
            }
            var d = _controlForm.Width / (Width - 50.0);
            if (d < 0.1) return 0.1;
            if (d > 0.9) return 0.9;
            return d;
        }

        /// <summary>
        /// Moving the window moves the backing form and the reticule overlay with it.
        /// </summary>
        private void RenreViaForm_LocationChanged(object sender, EventArgs e)
        {
            ResizeBackingForm();
            _previewWindow.RelocateReticule();
        }
        /// <summary>
        /// Mirrors this form onto the backing form. Minimized minimizes it; normal and maximized
        /// both give a normal-state backing form at this form's location and size, so even a
        /// maximized window is covered by explicit bounds.
        /// </summary>
        private void ResizeBackingForm()
        {
            if (_backingForm != null)
            {
                switch (WindowState)
                {
                    case FormWindowState.Minimized:
                        _backingForm.WindowState = FormWindowState.Minimized;
                        break;
                    case FormWindowState.Normal:
                    case FormWindowState.Maximized:
                        _backingForm.Location = Location;
                        _backingForm.Size = new Size(Width, Height);
                        _backingForm.WindowState = FormWindowState.Normal;
                        break;
                }
                _backingForm.Invalidate();
            }
        }

        private void optionsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Generate menu lazily
            PopulateOptionsMenu();
        }

        /// <summary>
        /// Asks the model for fresh items before clearing the old ones, then appends them below the
        /// designer's separator. Each returned item must be a ToolStripMenuItem for the loop's
        /// cast.
        /// </summary>
        private void PopulateOptionsMenu()
        {
            var menuItems = Model.MakeMenuOptions();
            ClearOptionsMenu();
            foreach (ToolStripMenuItem item in menuItems)
            {
                optionsToolStripMenuItem.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Removes items from the end until the last remaining item is a separator, so the
        /// designer's full-screen item and its separator stay while all model-generated items go.
        /// </summary>
        private void ClearOptionsMenu()
        {
            while (true)
            {
                var ix = optionsToolStripMenuItem.DropDownItems.Count - 1;
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse - don't change this it aint true!
                if (optionsToolStripMenuItem.DropDownItems[ix] is ToolStripSeparator)
                    break;
                optionsToolStripMenuItem.DropDownItems.RemoveAt(ix);
            }
        }

        /// <summary>
        /// Progress appears only when a maximum is known; without MaxValue the status bar stays as
        /// it was.
        /// </summary>
        private void ShowProgress(Models.CaptureProgressInfo info)
        {
            if (info.MaxValue != null)
            {
                separator1.Visible = true;
                lblProgress.Text = info.Text;
                lblProgress.Visible = true;
                tsProgress.Maximum = info.MaxValue.Value;
                tsProgress.Value = info.Value;
                tsProgress.Visible = true;
            }
        }

        /// <summary>
        /// Text always updates, but a value outside the bar's range is ignored and the bar keeps
        /// its previous value; with Maximum 500, a value of 510 leaves the bar unchanged.
        /// </summary>
        private void UpdateProgress(Models.CaptureProgressInfo info)
        {
            lblProgress.Text = info.Text;
            var val = info.Value;
            if (val >= tsProgress.Minimum && val <= tsProgress.Maximum)
            {
                tsProgress.Value = info.Value;
            }
        }

        private void HideProgress()
        {
            separator1.Visible = false;
            lblProgress.Visible = false;
            tsProgress.Visible = false;
        }


        /// <summary>
        /// Called by OnTimer with allStats false. The frame-progress bar and labels are visible
        /// only when the status includes FrameProgress, and a null status clears the status text.
        /// </summary>
        private void UpdateStatus(bool allStats)
        {
            // Don't update in the transition from camera to no camera
            if (!Model.IsCameraSelected) return;

            // Update status
            var status = Camera.GetStatus(allStats);
            if (status != null)
            {
                if (status.FrameProgress != null)
                {
                    toolStripProgressBarFramePos.Value =
                        status.FrameProgress.PercentComplete.Constrain(0, 100);
                    toolStripFrameStatusText.Text = status.FrameProgress.ProgressText;
                }
                var frameProgressAvailable = status.FrameProgress != null;
                toolStripProgressBarFramePos.Visible = frameProgressAvailable;
                toolStripStatusLabelFrame.Visible = frameProgressAvailable;
                toolStripFrameStatusText.Visible = frameProgressAvailable;
                SetStatusText(status.StatusText);
            }
            else
            {
                SetStatusText("");
            }
        }

        /// <summary>
        /// The timer is created once with a 100 ms period and AutoReset; later calls only restart
        /// it.
        /// </summary>
        private void SetupTimer()
        {
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(100.0);
                _timer.AutoReset = true;
                _timer.Elapsed += _timer_Tick;
            }
            _timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread; it queues OnTimer rather than invoking it, so the pool
        /// thread never waits on the UI.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            try
            {
                // Ensures the resulting callback happens in the UI thread
                RunAsyncInUIThread(OnTimer);
            }
            catch (ObjectDisposedException)
            {
                // Ignore it, just means the app has closed, but the timer got missed
                // Probably caused by letting tabs hang around from previous apps...
            }
        }

        /// <summary>
        /// Runs about ten times a second on the UI thread: status every tick, capture progress only
        /// while capturing, and a pending reticule relocation once.
        /// </summary>
        private void OnTimer()
        {
            UpdateStatus(false);
            if (Camera.Capturing)
            {
                var info = Camera.GetProgressInfo();
                if (info != null)
                {
                    UpdateProgress(info);
                }
                else
                {
                    HideProgress();
                }
            }
            if (_relocateRequired)
            {
                _previewWindow.RelocateReticule();
                _relocateRequired = false;
            }
        }

        /// <summary>
        /// The guard drops any second opening request that arrives while the rebuild is running.
        /// </summary>
        private void devicesToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            if (!_updatingDevices)
            {
                // Protection against update requests coming during the UpdateDevices
                // call
                _updatingDevices = true;
                try
                {
                    UpdateDevicesMenu();
                }
                finally
                {
                    _updatingDevices = false;
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void UpdateDevicesMenu()
        {
            devicesToolStripMenuItem.DropDownItems.Clear();

            // The empty-string Tag matters: UpdateMenu enables only items with a non-null Tag,
            // which keeps Rescan usable while headers, separators and the placeholder stay
            // disabled.
            var tsi = new ToolStripMenuItem("&Rescan for Cameras")
            {
                Enabled = true,
                Tag = string.Empty
            };
            tsi.Click += (sender, args) => Model.RefreshCameras();
            devicesToolStripMenuItem.DropDownItems.Add(tsi);
            devicesToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());

            var cams = Model.Cameras;
            var first = true;
            var provider = "";
            foreach (var cp in cams)
            {
                if (!first && provider != cp.CaptureProviderDescription)
                {
                    // Add divider for new provider
                    devicesToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
                }
                if(provider != cp.CaptureProviderDescription)
                    devicesToolStripMenuItem.DropDownItems.Add(
                        new ToolStripMenuItem(cp.CaptureProviderDescription) {Enabled = false});
                provider = cp.CaptureProviderDescription;
                var tsm = new ToolStripMenuItem(cp.DeviceName)
                {
                    Tag = cp,
                    Enabled = true,
                    Checked = Model.SelectedCamera == cp
                };
                tsm.Click += deviceMenuItemClick;
                devicesToolStripMenuItem.DropDownItems.Add(tsm);
                first = false;
            }

            if (first)
            {
                devicesToolStripMenuItem.DropDownItems.Add(new ToolStripMenuItem()
                {
                    Enabled = false,Text=Properties.Resources.MultiCaptureProvider_GetDeviceMenuItems_No_Cameras_Available
                });
            }
        }

        /// <summary>
        /// Opens the clicked camera, or closes it if it is already the selected one. For cameras
        /// not on a direct driver, lower-cased device names matching certain patterns first show a
        /// Yes/No warning, and No aborts without changing the selection.
        /// </summary>
        private void deviceMenuItemClick(object sender, EventArgs e)
        {
            var device = (Models.Camera)((ToolStripMenuItem)sender).Tag;
            if (!device.IsDirectDriver)
            {
                var dname = device.DeviceName.ToLower();
                if (dname.StartsWith("asi") || dname.Contains("qhy") || dname.Contains("pelrolia") || dname.StartsWith("basler") || dname.Contains("neximage") || dname.Contains("skyris"))
                {
                    if (MessageBox.Show(this, "It looks like you are about to open a camera using a DirectShow or ASCOM driver that RenreVia can control directly.\r\n\r\n" +
                            "This probably means that your camera is appearing more than once in the Cameras menu. Pick the entry nearest the top of the menu to let RenreVia control your camera directly. " +
                            "This will give the best performance and the most control over your camera.\r\n\r\nDo you want to open this camera anyway?", "Continue opening this Camera?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                }
                if(dname.Contains("orion ssag"))
                {
                    if (MessageBox.Show(this,
                    "Ooops, it looks like you're trying to use the ASCOM driver for the Orion SSAG camera.\r\n\r\nThe Orion SSAG ASCOM driver seems to be buggy as it frequently crashes RenreVia when you click 'OK' on it's ASCOM Setup page.\r\nI'm sorry to say that I have no way of fixing this bug in RenreVia.\r\n\r\nIf you manage to make this camera work, please report how to do it to info@astrocapture.example, thanks!", "Continue opening this Camera?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                }
            }

            // Clicking the selected camera again sets the selection to null.
            Model.SelectedCamera = Model.SelectedCamera == device ? null : device;
        }

        private void SetAppCaption()
        {
            Text = Model.Caption;
        }

        /// <summary>
        /// Refreshes caption and strips. Device items are disabled during capture. In the Options
        /// menu, items after the first separator are disabled during capture, while the separator
        /// and items before it stay untouched.
        /// </summary>
        private void UpdateMenu()
        {
            SetAppCaption();
            UpdateToolstrip();
            deleteLastCaptureToolStripMenuItem.Enabled = Model.CanDeleteLastOutput;

            foreach (ToolStripItem tsi in devicesToolStripMenuItem.DropDownItems)
            {
                tsi.Enabled = (!Camera.Capturing && tsi.Tag != null);
            }

            var bAlreadySeperator = false;
            foreach (ToolStripItem tsi in optionsToolStripMenuItem.DropDownItems)
            {
                if (bAlreadySeperator == false)
                    bAlreadySeperator = tsi is ToolStripSeparator;
                else
                    tsi.Enabled = !Camera.Capturing;
            }
        }

        private void SetStatusText(string status)
        {
            lblStatus.Text = status;
        }



        /// <summary>
        /// Escape stops a running capture; with no capture running the key is ignored.
        /// </summary>
        private void RenreVia_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Escape)
            {
                if(Camera.Capturing)
                {
                    Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, "Stopping capture because escape key pressed");
                    Camera.StopCapture();
                }
            }
        }

        /// <summary>
        /// Goes through the Camera property, so with no camera selected the call lands on the null
        /// camera.
        /// </summary>
        private void toolStripButtonSnapshot_Click(object sender, EventArgs e)
        {
            Camera.CaptureSingleFrame();
        }
        
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void WaitForNextCaptureInSequence()
        {
            Enabled = true;
            _viewModel.MenusEnabled = false;
            Camera.CaptureConfig.CaptureSequenceCount--;
            ShowNotification(new Base.NotificationMessage(
                    $"Capture Sequence Running, {Camera.CaptureConfig.CaptureSequenceCount} remaining, %REMAIN% until next capture.",
                    Base.NotificationStatus.Information, false,Camera.CaptureConfig.CaptureSequenceInterval,
                    sequence_Next,
                    new Base.NotificationButton("Don't Wait", sequence_Next),
                    new Base.NotificationButton("Cancel", sequence_Reset)
            ));
        }

        /// <summary>
        /// Abandons the sequence: menus come back and the camera's capture configuration is reset.
        /// </summary>
        private void sequence_Reset()
        {
            _viewModel.MenusEnabled = true;
            Camera?.CaptureConfig.Reset();
            UpdateMenu();
        }

        /// <summary>
        /// Advances a waiting sequence. While previewing, a running capture is stopped, and its
        /// CaptureStopped event leads back through OnStopCapture; otherwise the next capture starts
        /// with the existing configuration and no dialog. Without preview the configuration is
        /// reset.
        /// </summary>
        private void sequence_Next()
        {
            _viewModel.MenusEnabled = true;
            if (Camera != null && Camera.IsPreviewing)
            {
                if (Camera.Capturing)
                    Camera.StopCapture();
                else
                {
                    StartNewCapture(false);
                    Camera.RunCapture();
                }
            }
            else
            {
                Camera?.CaptureConfig.Reset();
            }
            UpdateMenu();
        }

        /// <summary>
        /// Prepares the camera and, when asked, opens the capture-length dialog; preparation
        /// failure ends it silently.
        /// </summary>
        private void StartNewCapture(bool showDialog)
        {
            Base.Utilities.Tracer.TraceStart(Base.Utilities.LogLevel.Info);
            if (!Camera.PrepareToCapture())
                return;

            if (showDialog)
                ShowCaptureLengthDialog();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void ShowCaptureLengthDialog()
        {
            Base.Utilities.Tracer.TraceStart(Base.Utilities.LogLevel.Info);
            _viewModel.Enabled = false;
            var scf = new StartCaptureForm(Camera as Models.Camera)
            {
                Owner = this 
            };
            scf.Show();
            scf.Activate();
            _viewModel.MenusEnabled = false;
            scf.FormClosed += (Object sender, FormClosedEventArgs e) =>
                {
                    _viewModel.MenusEnabled = true;
                    if (scf.DialogResult == DialogResult.OK)
                    {
                        Camera.CaptureConfig = scf.Configuration;
                        Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.Info, "About to run the capture : " + scf.Configuration);
                        _viewModel.Enabled = false;
                        Camera.RunCapture();
                    }
                    else
                    {
                        Camera.CancelCapture();
                        _viewModel.Enabled = true;
                    }
                    UpdateMenu();
                };
        }


        /// <summary>
        /// With preview stopped, the settings panel's controls are cleared and disabled, and a
        /// pending sequence is aborted with a warning.
        /// </summary>
        private void OnStopPreview()
        {
            Invalidate();
            _controlForm.ItemsEnabled = false;
            _controlForm.ClearControls();
            if (Camera?.MoreInSequence() ?? false)
            {
                ShowNotification(new Base.NotificationMessage("Capture sequence aborted because the camera was stopped.", Base.NotificationStatus.Warning, true,30));
                sequence_Reset();
            }
            Refresh();
        }

        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Selects the last capture file in Explorer when it still exists; otherwise Explorer opens
        /// the capture folder.
        /// </summary>
        private void openCaptureFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var lastFile = Model.GetLastCaptureFilename();
            if (!string.IsNullOrEmpty(lastFile) && File.Exists(lastFile))
            {
                Process.Start("explorer.exe", $"/select,\"{lastFile}\"");
                return;
            }
            Process.Start("explorer.exe", Model.CaptureFolder);
        }

        /// <summary>
        /// Deletes only after a Yes, and then disables the menu item until UpdateMenu re-reads
        /// CanDeleteLastOutput.
        /// </summary>
        private void deleteLastCaptureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, string.Format(Properties.Resources.RenreViaForm_deleteLastCaptureToolStripMenuItem_Click_Are_you_sure_you_want_to_delete_the_capture__0__, Model.GetLastOutputName()), "RenreVia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes)
            {
                Model.DeleteLastOutput();
                deleteLastCaptureToolStripMenuItem.Enabled = false;
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAboutWindow();
        }

        private void startCaptureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartNewCapture(true);
        }

        /// <summary>
        /// Used by Stop, Pause, Stop Capture and Capture Dark; the sender's Tag must be a
        /// ToolbarButtonViewModel or the cast throws.
        /// </summary>
        private void CommandToolStripItem_Click(object sender, EventArgs e)
        {
            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.UIActivity, $"Button Pressed {((ToolStripItem) sender).Text}");
            ((ViewModels.ToolbarButtonViewModel)((ToolStripItem) sender).Tag).Action();
        }

        private void toolStripButtonStart_Click(object sender, EventArgs e)
        {
            StartNewCapture(true);
        }

        /// <summary>
        /// Re-enters itself on the UI thread via BeginInvoke; only NightMode and CaptureFolder
        /// changes are handled and all other properties are ignored.
        /// </summary>
        private void SettingsOnSettingChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<PropertyChangedEventArgs>(SettingsOnSettingChanged),
                    sender, propertyChangedEventArgs);
                return;
            }
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "NightMode":
                    if (Model.Settings.NightMode)
                    {
                        SetNightMode();
                    }
                    else
                    {
                        ClearNightMode();
                    }
                    break;
                case "CaptureFolder":
                    SetAppCaption();
                    break;
            }
        }

        /// <summary>
        /// Persists window and panel state on close. ClosedCleanly becomes true here, which is what
        /// lets the next start auto-connect. The video device is stored only when a camera is
        /// selected, and location and size only when not maximized, so earlier saved values remain
        /// otherwise. An exception before Save skips saving entirely and is only traced.
        /// </summary>
        private void SaveDefaultSettings()
        {
            try
            {
                if (Model?.IsCameraSelected ?? false)
                {
                    Properties.Settings.Default.VideoDevice = Camera?.VideoDeviceId;
                }
                Properties.Settings.Default.ClosedCleanly = true;
                Properties.Settings.Default.SettingsPanelAutoSlide = false;
                Properties.Settings.Default.SettingsPanelWidth = _controlForm.Width;
                // Auto-slide is saved as true only for the two auto-hide dock states.
                if (_controlForm.DockState == DockState.DockRightAutoHide || _controlForm.DockState == DockState.DockLeftAutoHide)
                {
                    Properties.Settings.Default.SettingsPanelAutoSlide = true;
                }
                Properties.Settings.Default.StartMaximized = WindowState == FormWindowState.Maximized;
                Properties.Settings.Default.DefaultZoom = toolStripComboBoxZoom.SelectedIndex;
                if (!Properties.Settings.Default.StartMaximized)
                {
                    Properties.Settings.Default.StartLocation = Location;
                    Properties.Settings.Default.DefaultSize = Size;
                }

                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Base.Utilities.Tracer.TraceException("SaveDefaultSettings", ex);
            }
        }

        /// <summary>
        /// Detaching from the backing form before hiding it keeps this window visible and restores
        /// full opacity.
        /// </summary>
        private void ClearNightMode()
        {
            Owner = null;
            _backingForm.Hide();

            Opacity = 1.0;
        }

        /// <summary>
        /// The backing form is shown and aligned before this form is made its owned window, which
        /// keeps this form above it. At 0.3 opacity the backing form shows through, and an open
        /// settings dialog is re-activated after BringToFront.
        /// </summary>
        private void SetNightMode()
        {
            _backingForm.Show();
            ResizeBackingForm();
            Owner = _backingForm;

            Opacity = 0.3;
            BringToFront();
            _settingsWindow?.Activate();
        }

        /// <summary>
        /// Toggles the log form and sets the menu check from its actual visibility.
        /// </summary>
        private void showLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!_logForm.Visible)
                _logForm.Show(this);
            else
                _logForm.Hide();
            showLogToolStripMenuItem.Checked = _logForm.Visible;
        }

        /// <summary>
        /// Toggles full screen. Entering saves bounds and state, switches to Normal because bounds
        /// set while maximized would not apply, removes the border, hides the strips and fills the
        /// primary screen. The 2-pixel top padding leaves a band of the form's own surface
        /// uncovered, where RenreViaForm_MouseMove can see the pointer. Leaving restores border,
        /// strips, state and bounds.
        /// </summary>
        private void fullScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FormBorderStyle == FormBorderStyle.None)
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                ShowMenusEtc(true);
                this.WindowState = _oldState;
                this.Bounds = _bounds;
                _fullScreen = false;
                this.Padding = new Padding(0);
                fullScreenToolStripMenuItem.Checked = false;
            }
            else
            {
                _fullScreen = true;
                _bounds = this.Bounds;
                _oldState = this.WindowState;
                WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.None;
                ShowMenusEtc(false);
                this.Bounds = Screen.PrimaryScreen.Bounds;
                this.Padding = new Padding(0,2,0,0);
                fullScreenToolStripMenuItem.Checked = true;
            }
        }

        /// <summary>
        /// Menu bar and toolbar are always shown or hidden together.
        /// </summary>
        private void ShowMenusEtc(bool show)
        {
            menuStrip1.Visible = show;
            toolStrip1.Visible = show;
        }

        /// <summary>
        /// In full screen, moving the pointer into the top 5 pixels of the form brings the strips
        /// back.
        /// </summary>
        private void RenreViaForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (_fullScreen && !menuStrip1.Visible && e.Y < 5)
            {
                ShowMenusEtc(true);
            }
        }

        /// <summary>
        /// Hides the strips again when the pointer leaves the toolbar with its Y at or below the
        /// menu bar's bottom; leaving upward into the menu keeps them shown.
        /// </summary>
        private void toolStrip1_MouseLeave(object sender, EventArgs e)
        {
            if (_fullScreen && menuStrip1.Visible)
            {
                if (Cursor.Position.Y >= menuStrip1.Bottom)
                {
                    ShowMenusEtc(false);
                }
            }
        }

        /// <summary>
        /// Maps the model's enable flag straight onto Control.Enabled.
        /// </summary>
        bool Models.IEnablableWindow.Enabled
        {
            get => Enabled; set => Enabled = value;
        }

        /// <summary>
        /// Win32 imports for locating the window under a point and forwarding a message to it.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
            public static extern IntPtr WindowFromPoint(Int32 xPoint, Int32 yPoint);
            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);
        }

        /// <summary>
        /// Redirects mouse-wheel messages to the window under the pointer instead of the focused
        /// one. The pointer's screen coordinates come from LParam: the low word as signed x, and an
        /// arithmetic shift for y, which keeps negative values on multi-monitor layouts. The
        /// message is forwarded and consumed only when that window differs from the target and
        /// belongs to a WinForms control; otherwise it dispatches normally.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // Crudely route scrolling wheel messages to the handling window. Misses out panels, maybe should recursively search for a handler
            // anything in the child windows can process it.
            if (m.Msg == 0x020A)
            {
                var pt = new Point((short)((int)m.LParam & 0xFFFF), (int)m.LParam >> 16);
                var hwnd = RenreViaForm.NativeMethods.WindowFromPoint(pt.X, pt.Y);
                if (hwnd != IntPtr.Zero && hwnd != m.HWnd && Control.FromHandle(hwnd) != null)
                {
                    RenreViaForm.NativeMethods.SendMessage(hwnd, m.Msg, m.WParam, m.LParam);
                    return true;
                }
            }
            return false;
        }

        private void dockPanel1_ActiveAutoHideContentChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Set only during UpdateControlDockFractions and _resizing only during a main-window
        /// border drag; both suppress recording the panel width.
        /// </summary>
        private bool _updatingFractions;
        private bool _resizing;
        /// <summary>
        /// Window state at the end of the last main SizeChanged, compared by
        /// OnControlFormOnSizeChanged.
        /// </summary>
        private FormWindowState _lastWindowState;
        private NotificationViewModel _notificationViewModel;

        /// <summary>
        /// Modal bug-report dialog owned by this window.
        /// </summary>
        private void reportABugToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var brw = new BugReportWindow();
            brw.ShowDialog(this);

        }

        /// <summary>
        /// Gives the toolbar focus when the pointer enters it, unless focus is already inside it.
        /// </summary>
        private void toolStrip1_MouseEnter(object sender, EventArgs e)
        {
            if (!toolStrip1.ContainsFocus)
                toolStrip1.Focus();
        }

        /// <summary>
        /// Same behaviour for the menu bar.
        /// </summary>
        private void menuStrip1_MouseEnter(object sender, EventArgs e)
        {
           if (!menuStrip1.ContainsFocus)
               menuStrip1.Focus();
        }

        /// <summary>
        /// Only traces; the FormClosed handler does the shutdown work.
        /// </summary>
        private void RenreViaForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Base.Utilities.Tracer.Trace(Base.Utilities.LogLevel.Info, "Main window closing.");
        }

        /// <summary>
        /// The split button's main part repeats the last saved quick-capture option.
        /// </summary>
        private void toolStripQuickCaptureButton_ButtonClick(object sender, EventArgs e)
        {
            QuickCapture();
        }

        /// <summary>
        /// Unlike the generic combo handler, this copies the editable text unconditionally, so a
        /// typed target name not in the list reaches the view model when focus leaves.
        /// </summary>
        private void toolStripComboBoxObjectName_Leave(object sender, EventArgs e)
        {
            var combo = (ToolStripComboBox)sender;
            var comboViewModel = ((ViewModels.ToolbarComboViewModel)combo.Tag);
            comboViewModel.SelectedItem = toolStripComboBoxObjectName.Text;
        }

        /// <summary>
        /// Uses Text rather than SelectedItem, the same as the Leave handler.
        /// </summary>
        private void toolStripComboBoxObjectName_SelectedIndexChanged(object sender, EventArgs e)
        {
            var combo = (ToolStripComboBox)sender;
            var comboViewModel = ((ViewModels.ToolbarComboViewModel)combo.Tag);
            comboViewModel.SelectedItem = toolStripComboBoxObjectName.Text;
        }

        /// <summary>
        /// Set when the settings panel changes dock state and consumed once by OnTimer.
        /// </summary>
        private bool _relocateRequired;

        private void toolStripComboBoxObjectName_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens settings modally; _settingsWindow is tracked only while the dialog is open and
        /// cleared in finally even if showing it throws.
        /// </summary>
        private void renreViaSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var settingsWindow = new UI.SettingsUI.SettingsWindow()
                {
                    DataContext = new ViewModels.SettingsViewModel(Model)
                };
                _settingsWindow = settingsWindow;
                settingsWindow.ShowDialog(this);
            }
            finally
            {
                _settingsWindow = null;
            }
        }

        /// <summary>
        /// The help file is named relative to the process's working directory.
        /// </summary>
        private void viewHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, "RenreViaUserManual.chm");
        }

        private void supportForumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RenreVia.Base.ExtensionMethods.LaunchAsUrl("http://forums.astrocapture.example");
        }

        /// <summary>
        /// Fires on CheckedChanged, including changes made by SetCheck during syncing, so the view
        /// model's Checked is updated and its Action runs on every change.
        /// </summary>
        private void CommandButtonCheckChanged(object sender, EventArgs e)
        {
            var button = (ViewModels.ToolbarButtonViewModel)((ToolStripItem)sender).Tag;
            button.Checked = ((ToolStripButton)sender).Checked;
            button.Action();
        }

        /// <summary>
        /// Designer layout: builds menus, status bar, dock panel theme and toolbar, applies
        /// localized resources and hooks the events above. Controls are added under suspended
        /// layout, with Maximized as the default state, which the Load handler may override.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenreViaForm));
            WeifenLuo.WinFormsUI.Docking.DockPanelSkin dockPanelSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPanelSkin();
            WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin autoHideStripSkin1 = new WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient1 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin dockPaneStripSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient dockPaneStripGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient2 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient2 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient3 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient dockPaneStripToolWindowGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient4 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient5 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient3 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient6 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient7 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renreViaSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.devicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fullScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.xToolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.captureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteLastCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openCaptureFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.xToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.captureDarkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.liveStackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.polarAlignToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scriptingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runScriptToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aToolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reportABugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportForumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblPad = new System.Windows.Forms.ToolStripStatusLabel();
            this.separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripStatusLabelFrame = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBarFramePos = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripFrameStatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblProgress = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.wpfHostControl1 = new WPFHostControl();
            this.toolStripButtonStart = new System.Windows.Forms.ToolStripButton();
            this.toolStripQuickCaptureButton = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripButtonStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPause = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSnapshot = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLiveStack = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxObjectName = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboPreviewFilter = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonSelectionArea = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitReticuleButton = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxZoom = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonHistogam = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButtonFocusScore = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.devicesToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.captureToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.scriptingToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.MouseEnter += new System.EventHandler(this.menuStrip1_MouseEnter);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renreViaSettingsToolStripMenuItem,
            this.exitToolStripMenuItem,
            this.exitToolStripMenuItem1});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // renreViaSettingsToolStripMenuItem
            // 
            this.renreViaSettingsToolStripMenuItem.Name = "renreViaSettingsToolStripMenuItem";
            resources.ApplyResources(this.renreViaSettingsToolStripMenuItem, "renreViaSettingsToolStripMenuItem");
            this.renreViaSettingsToolStripMenuItem.Click += new System.EventHandler(this.renreViaSettingsToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            resources.ApplyResources(this.exitToolStripMenuItem1, "exitToolStripMenuItem1");
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // devicesToolStripMenuItem
            // 
            this.devicesToolStripMenuItem.Name = "devicesToolStripMenuItem";
            resources.ApplyResources(this.devicesToolStripMenuItem, "devicesToolStripMenuItem");
            this.devicesToolStripMenuItem.DropDownOpening += new System.EventHandler(this.devicesToolStripMenuItem_DropDownOpening);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fullScreenToolStripMenuItem,
            this.xToolStripMenuItem1});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            resources.ApplyResources(this.optionsToolStripMenuItem, "optionsToolStripMenuItem");
            this.optionsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.optionsToolStripMenuItem_DropDownOpening);
            // 
            // fullScreenToolStripMenuItem
            // 
            this.fullScreenToolStripMenuItem.Name = "fullScreenToolStripMenuItem";
            resources.ApplyResources(this.fullScreenToolStripMenuItem, "fullScreenToolStripMenuItem");
            this.fullScreenToolStripMenuItem.Click += new System.EventHandler(this.fullScreenToolStripMenuItem_Click);
            // 
            // xToolStripMenuItem1
            // 
            this.xToolStripMenuItem1.Name = "xToolStripMenuItem1";
            resources.ApplyResources(this.xToolStripMenuItem1, "xToolStripMenuItem1");
            // 
            // captureToolStripMenuItem
            // 
            this.captureToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startCaptureToolStripMenuItem,
            this.stopCaptureToolStripMenuItem,
            this.deleteLastCaptureToolStripMenuItem,
            this.openCaptureFolderToolStripMenuItem,
            this.xToolStripMenuItem,
            this.captureDarkToolStripMenuItem});
            this.captureToolStripMenuItem.Name = "captureToolStripMenuItem";
            resources.ApplyResources(this.captureToolStripMenuItem, "captureToolStripMenuItem");
            // 
            // startCaptureToolStripMenuItem
            // 
            this.startCaptureToolStripMenuItem.Name = "startCaptureToolStripMenuItem";
            resources.ApplyResources(this.startCaptureToolStripMenuItem, "startCaptureToolStripMenuItem");
            this.startCaptureToolStripMenuItem.Click += new System.EventHandler(this.startCaptureToolStripMenuItem_Click);
            // 
            // stopCaptureToolStripMenuItem
            // 
            this.stopCaptureToolStripMenuItem.Name = "stopCaptureToolStripMenuItem";
            resources.ApplyResources(this.stopCaptureToolStripMenuItem, "stopCaptureToolStripMenuItem");
            this.stopCaptureToolStripMenuItem.Click += new System.EventHandler(this.CommandToolStripItem_Click);
            // 
            // deleteLastCaptureToolStripMenuItem
            // 
            this.deleteLastCaptureToolStripMenuItem.Name = "deleteLastCaptureToolStripMenuItem";
            resources.ApplyResources(this.deleteLastCaptureToolStripMenuItem, "deleteLastCaptureToolStripMenuItem");
            this.deleteLastCaptureToolStripMenuItem.Click += new System.EventHandler(this.deleteLastCaptureToolStripMenuItem_Click);
            // 
            // openCaptureFolderToolStripMenuItem
            // 
            this.openCaptureFolderToolStripMenuItem.Name = "openCaptureFolderToolStripMenuItem";
            resources.ApplyResources(this.openCaptureFolderToolStripMenuItem, "openCaptureFolderToolStripMenuItem");
            this.openCaptureFolderToolStripMenuItem.Click += new System.EventHandler(this.openCaptureFolderToolStripMenuItem_Click);
            // 
            // xToolStripMenuItem
            // 
            this.xToolStripMenuItem.Name = "xToolStripMenuItem";
            resources.ApplyResources(this.xToolStripMenuItem, "xToolStripMenuItem");
            // 
            // captureDarkToolStripMenuItem
            // 
            this.captureDarkToolStripMenuItem.Name = "captureDarkToolStripMenuItem";
            resources.ApplyResources(this.captureDarkToolStripMenuItem, "captureDarkToolStripMenuItem");
            this.captureDarkToolStripMenuItem.Click += new System.EventHandler(this.CommandToolStripItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.liveStackToolStripMenuItem,
            this.polarAlignToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
            // 
            // liveStackToolStripMenuItem
            // 
            this.liveStackToolStripMenuItem.CheckOnClick = true;
            this.liveStackToolStripMenuItem.Name = "liveStackToolStripMenuItem";
            resources.ApplyResources(this.liveStackToolStripMenuItem, "liveStackToolStripMenuItem");
            this.liveStackToolStripMenuItem.Click += new System.EventHandler(this.TransformMenuButtonClick);
            // 
            // polarAlignToolStripMenuItem
            // 
            this.polarAlignToolStripMenuItem.CheckOnClick = true;
            this.polarAlignToolStripMenuItem.Name = "polarAlignToolStripMenuItem";
            resources.ApplyResources(this.polarAlignToolStripMenuItem, "polarAlignToolStripMenuItem");
            this.polarAlignToolStripMenuItem.Click += new System.EventHandler(this.TransformMenuButtonClick);
            // 
            // scriptingToolStripMenuItem
            // 
            this.scriptingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showConsoleToolStripMenuItem,
            this.runScriptToolStripMenuItem});
            this.scriptingToolStripMenuItem.Name = "scriptingToolStripMenuItem";
            resources.ApplyResources(this.scriptingToolStripMenuItem, "scriptingToolStripMenuItem");
            // 
            // showConsoleToolStripMenuItem
            // 
            this.showConsoleToolStripMenuItem.Name = "showConsoleToolStripMenuItem";
            resources.ApplyResources(this.showConsoleToolStripMenuItem, "showConsoleToolStripMenuItem");
            this.showConsoleToolStripMenuItem.Click += new System.EventHandler(this.showConsoleToolStripMenuItem_Click);
            // 
            // runScriptToolStripMenuItem
            // 
            this.runScriptToolStripMenuItem.Name = "runScriptToolStripMenuItem";
            resources.ApplyResources(this.runScriptToolStripMenuItem, "runScriptToolStripMenuItem");
            this.runScriptToolStripMenuItem.Click += new System.EventHandler(this.runScriptToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewHelpToolStripMenuItem,
            this.aToolStripMenuItem1,
            this.checkForUpdatesToolStripMenuItem,
            this.reportABugToolStripMenuItem,
            this.showLogToolStripMenuItem,
            this.supportForumToolStripMenuItem,
            this.aToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // viewHelpToolStripMenuItem
            // 
            this.viewHelpToolStripMenuItem.Name = "viewHelpToolStripMenuItem";
            resources.ApplyResources(this.viewHelpToolStripMenuItem, "viewHelpToolStripMenuItem");
            this.viewHelpToolStripMenuItem.Click += new System.EventHandler(this.viewHelpToolStripMenuItem_Click);
            // 
            // aToolStripMenuItem1
            // 
            this.aToolStripMenuItem1.Name = "aToolStripMenuItem1";
            resources.ApplyResources(this.aToolStripMenuItem1, "aToolStripMenuItem1");
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            resources.ApplyResources(this.checkForUpdatesToolStripMenuItem, "checkForUpdatesToolStripMenuItem");
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // reportABugToolStripMenuItem
            // 
            this.reportABugToolStripMenuItem.Name = "reportABugToolStripMenuItem";
            resources.ApplyResources(this.reportABugToolStripMenuItem, "reportABugToolStripMenuItem");
            this.reportABugToolStripMenuItem.Click += new System.EventHandler(this.reportABugToolStripMenuItem_Click);
            // 
            // showLogToolStripMenuItem
            // 
            this.showLogToolStripMenuItem.Name = "showLogToolStripMenuItem";
            resources.ApplyResources(this.showLogToolStripMenuItem, "showLogToolStripMenuItem");
            this.showLogToolStripMenuItem.Click += new System.EventHandler(this.showLogToolStripMenuItem_Click);
            // 
            // supportForumToolStripMenuItem
            // 
            this.supportForumToolStripMenuItem.Name = "supportForumToolStripMenuItem";
            resources.ApplyResources(this.supportForumToolStripMenuItem, "supportForumToolStripMenuItem");
            this.supportForumToolStripMenuItem.Click += new System.EventHandler(this.supportForumToolStripMenuItem_Click);
            // 
            // aToolStripMenuItem
            // 
            this.aToolStripMenuItem.Name = "aToolStripMenuItem";
            resources.ApplyResources(this.aToolStripMenuItem, "aToolStripMenuItem");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.lblPad,
            this.separator1,
            this.toolStripStatusLabelFrame,
            this.toolStripProgressBarFramePos,
            this.toolStripFrameStatusText,
            this.lblProgress,
            this.tsProgress});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            resources.ApplyResources(this.lblStatus, "lblStatus");
            // 
            // lblPad
            // 
            this.lblPad.Name = "lblPad";
            resources.ApplyResources(this.lblPad, "lblPad");
            this.lblPad.Spring = true;
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            resources.ApplyResources(this.separator1, "separator1");
            // 
            // toolStripStatusLabelFrame
            // 
            this.toolStripStatusLabelFrame.Name = "toolStripStatusLabelFrame";
            resources.ApplyResources(this.toolStripStatusLabelFrame, "toolStripStatusLabelFrame");
            // 
            // toolStripProgressBarFramePos
            // 
            this.toolStripProgressBarFramePos.Name = "toolStripProgressBarFramePos";
            resources.ApplyResources(this.toolStripProgressBarFramePos, "toolStripProgressBarFramePos");
            this.toolStripProgressBarFramePos.Step = 1;
            this.toolStripProgressBarFramePos.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // toolStripFrameStatusText
            // 
            this.toolStripFrameStatusText.Name = "toolStripFrameStatusText";
            resources.ApplyResources(this.toolStripFrameStatusText, "toolStripFrameStatusText");
            // 
            // lblProgress
            // 
            this.lblProgress.Name = "lblProgress";
            resources.ApplyResources(this.lblProgress, "lblProgress");
            // 
            // tsProgress
            // 
            this.tsProgress.Name = "tsProgress";
            resources.ApplyResources(this.tsProgress, "tsProgress");
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dockPanel1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // dockPanel1
            // 
            this.dockPanel1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.dockPanel1, "dockPanel1");
            this.dockPanel1.DockBackColor = System.Drawing.SystemColors.Control;
            this.dockPanel1.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingSdi;
            this.dockPanel1.Name = "dockPanel1";
            dockPanelGradient1.EndColor = System.Drawing.SystemColors.ControlLight;
            dockPanelGradient1.StartColor = System.Drawing.SystemColors.ControlLight;
            autoHideStripSkin1.DockStripGradient = dockPanelGradient1;
            tabGradient1.EndColor = System.Drawing.SystemColors.Control;
            tabGradient1.StartColor = System.Drawing.SystemColors.Control;
            tabGradient1.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            autoHideStripSkin1.TabGradient = tabGradient1;
            autoHideStripSkin1.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            dockPanelSkin1.AutoHideStripSkin = autoHideStripSkin1;
            tabGradient2.EndColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient2.StartColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient2.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripGradient1.ActiveTabGradient = tabGradient2;
            dockPanelGradient2.EndColor = System.Drawing.SystemColors.Control;
            dockPanelGradient2.StartColor = System.Drawing.SystemColors.Control;
            dockPaneStripGradient1.DockStripGradient = dockPanelGradient2;
            tabGradient3.EndColor = System.Drawing.SystemColors.ControlLight;
            tabGradient3.StartColor = System.Drawing.SystemColors.ControlLight;
            tabGradient3.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripGradient1.InactiveTabGradient = tabGradient3;
            dockPaneStripSkin1.DocumentGradient = dockPaneStripGradient1;
            dockPaneStripSkin1.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            tabGradient4.EndColor = System.Drawing.SystemColors.ActiveCaption;
            tabGradient4.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient4.StartColor = System.Drawing.SystemColors.GradientActiveCaption;
            tabGradient4.TextColor = System.Drawing.SystemColors.ActiveCaptionText;
            dockPaneStripToolWindowGradient1.ActiveCaptionGradient = tabGradient4;
            tabGradient5.EndColor = System.Drawing.SystemColors.Control;
            tabGradient5.StartColor = System.Drawing.SystemColors.Control;
            tabGradient5.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripToolWindowGradient1.ActiveTabGradient = tabGradient5;
            dockPanelGradient3.EndColor = System.Drawing.SystemColors.ControlLight;
            dockPanelGradient3.StartColor = System.Drawing.SystemColors.ControlLight;
            dockPaneStripToolWindowGradient1.DockStripGradient = dockPanelGradient3;
            tabGradient6.EndColor = System.Drawing.SystemColors.InactiveCaption;
            tabGradient6.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient6.StartColor = System.Drawing.SystemColors.GradientInactiveCaption;
            tabGradient6.TextColor = System.Drawing.SystemColors.InactiveCaptionText;
            dockPaneStripToolWindowGradient1.InactiveCaptionGradient = tabGradient6;
            tabGradient7.EndColor = System.Drawing.Color.Transparent;
            tabGradient7.StartColor = System.Drawing.Color.Transparent;
            tabGradient7.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            dockPaneStripToolWindowGradient1.InactiveTabGradient = tabGradient7;
            dockPaneStripSkin1.ToolWindowGradient = dockPaneStripToolWindowGradient1;
            dockPanelSkin1.DockPaneStripSkin = dockPaneStripSkin1;
            this.dockPanel1.Theme = new PlainDockTheme(dockPanelSkin1);
            this.dockPanel1.ActiveAutoHideContentChanged += new System.EventHandler(this.dockPanel1_ActiveAutoHideContentChanged);
            // 
            // wpfHostControl1
            // 
            resources.ApplyResources(this.wpfHostControl1, "wpfHostControl1");
            this.wpfHostControl1.Name = "wpfHostControl1";
            this.wpfHostControl1.TrackHeight = false;
            // 
            // toolStripButtonStart
            // 
            resources.ApplyResources(this.toolStripButtonStart, "toolStripButtonStart");
            this.toolStripButtonStart.Name = "toolStripButtonStart";
            this.toolStripButtonStart.Click += new System.EventHandler(this.toolStripButtonStart_Click);
            // 
            // toolStripQuickCaptureButton
            // 
            this.toolStripQuickCaptureButton.Image = Properties.Resources.Video_small;
            resources.ApplyResources(this.toolStripQuickCaptureButton, "toolStripQuickCaptureButton");
            this.toolStripQuickCaptureButton.Name = "toolStripQuickCaptureButton";
            this.toolStripQuickCaptureButton.ButtonClick += new System.EventHandler(this.toolStripQuickCaptureButton_ButtonClick);
            // 
            // toolStripButtonStop
            // 
            resources.ApplyResources(this.toolStripButtonStop, "toolStripButtonStop");
            this.toolStripButtonStop.Name = "toolStripButtonStop";
            this.toolStripButtonStop.Click += new System.EventHandler(this.CommandToolStripItem_Click);
            // 
            // toolStripButtonPause
            // 
            resources.ApplyResources(this.toolStripButtonPause, "toolStripButtonPause");
            this.toolStripButtonPause.Name = "toolStripButtonPause";
            this.toolStripButtonPause.Click += new System.EventHandler(this.CommandToolStripItem_Click);
            // 
            // toolStripButtonSnapshot
            // 
            resources.ApplyResources(this.toolStripButtonSnapshot, "toolStripButtonSnapshot");
            this.toolStripButtonSnapshot.Name = "toolStripButtonSnapshot";
            this.toolStripButtonSnapshot.Click += new System.EventHandler(this.toolStripButtonSnapshot_Click);
            // 
            // toolStripButtonLiveStack
            // 
            this.toolStripButtonLiveStack.CheckOnClick = true;
            resources.ApplyResources(this.toolStripButtonLiveStack, "toolStripButtonLiveStack");
            this.toolStripButtonLiveStack.Name = "toolStripButtonLiveStack";
            this.toolStripButtonLiveStack.Click += new System.EventHandler(this.TransformMenuButtonClick);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            // 
            // toolStripComboBoxObjectName
            // 
            this.toolStripComboBoxObjectName.Name = "toolStripComboBoxObjectName";
            resources.ApplyResources(this.toolStripComboBoxObjectName, "toolStripComboBoxObjectName");
            this.toolStripComboBoxObjectName.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxObjectName_SelectedIndexChanged);
            this.toolStripComboBoxObjectName.Leave += new System.EventHandler(this.toolStripComboBoxObjectName_Leave);
            this.toolStripComboBoxObjectName.TextChanged += new System.EventHandler(this.toolStripComboBoxObjectName_TextChanged);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            resources.ApplyResources(this.toolStripLabel3, "toolStripLabel3");
            // 
            // toolStripComboPreviewFilter
            // 
            this.toolStripComboPreviewFilter.DropDownHeight = 212;
            this.toolStripComboPreviewFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.toolStripComboPreviewFilter, "toolStripComboPreviewFilter");
            this.toolStripComboPreviewFilter.Name = "toolStripComboPreviewFilter";
            this.toolStripComboPreviewFilter.SelectedIndexChanged += new System.EventHandler(this.ToolStripComboSelectedIndexChanged);
            // 
            // toolStripButtonSelectionArea
            // 
            this.toolStripButtonSelectionArea.CheckOnClick = true;
            this.toolStripButtonSelectionArea.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonSelectionArea, "toolStripButtonSelectionArea");
            this.toolStripButtonSelectionArea.Name = "toolStripButtonSelectionArea";
            this.toolStripButtonSelectionArea.CheckedChanged += new System.EventHandler(this.CommandButtonCheckChanged);
            // 
            // toolStripSplitReticuleButton
            // 
            this.toolStripSplitReticuleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripSplitReticuleButton, "toolStripSplitReticuleButton");
            this.toolStripSplitReticuleButton.Name = "toolStripSplitReticuleButton";
            this.toolStripSplitReticuleButton.ButtonClick += new System.EventHandler(this.toolStripSplitReticuleButton_ButtonClick);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
            // 
            // toolStripComboBoxZoom
            // 
            this.toolStripComboBoxZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxZoom.Items.AddRange(new object[] {
            resources.GetString("toolStripComboBoxZoom.Items"),
            resources.GetString("toolStripComboBoxZoom.Items1"),
            resources.GetString("toolStripComboBoxZoom.Items2"),
            resources.GetString("toolStripComboBoxZoom.Items3"),
            resources.GetString("toolStripComboBoxZoom.Items4"),
            resources.GetString("toolStripComboBoxZoom.Items5"),
            resources.GetString("toolStripComboBoxZoom.Items6"),
            resources.GetString("toolStripComboBoxZoom.Items7"),
            resources.GetString("toolStripComboBoxZoom.Items8")});
            this.toolStripComboBoxZoom.Name = "toolStripComboBoxZoom";
            resources.ApplyResources(this.toolStripComboBoxZoom, "toolStripComboBoxZoom");
            this.toolStripComboBoxZoom.SelectedIndexChanged += new System.EventHandler(this.ToolStripComboSelectedIndexChanged);
            // 
            // toolStripButtonHistogam
            // 
            this.toolStripButtonHistogam.CheckOnClick = true;
            this.toolStripButtonHistogam.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonHistogam, "toolStripButtonHistogam");
            this.toolStripButtonHistogam.Name = "toolStripButtonHistogam";
            this.toolStripButtonHistogam.Click += new System.EventHandler(this.TransformMenuButtonClick);
            // 
            // toolStripDropDownButtonFocusScore
            // 
            this.toolStripDropDownButtonFocusScore.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripDropDownButtonFocusScore, "toolStripDropDownButtonFocusScore");
            this.toolStripDropDownButtonFocusScore.Name = "toolStripDropDownButtonFocusScore";
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonStart,
            this.toolStripQuickCaptureButton,
            this.toolStripButtonStop,
            this.toolStripButtonPause,
            this.toolStripButtonSnapshot,
            this.toolStripButtonLiveStack,
            this.toolStripLabel1,
            this.toolStripComboBoxObjectName,
            this.toolStripLabel3,
            this.toolStripComboPreviewFilter,
            this.toolStripButtonSelectionArea,
            this.toolStripSplitReticuleButton,
            this.toolStripLabel2,
            this.toolStripComboBoxZoom,
            this.toolStripButtonHistogam,
            this.toolStripDropDownButtonFocusScore});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.MouseEnter += new System.EventHandler(this.toolStrip1_MouseEnter);
            this.toolStrip1.MouseLeave += new System.EventHandler(this.toolStrip1_MouseLeave);
            // 
            // RenreViaForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wpfHostControl1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "RenreViaForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RenreViaForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RenreVia_FormClosed);
            this.Load += new System.EventHandler(this.RenreViaForm_Load);
            this.Shown += new System.EventHandler(this.RenreVia_Shown);
            this.LocationChanged += new System.EventHandler(this.RenreViaForm_LocationChanged);
            this.SizeChanged += new System.EventHandler(this.RenreViaForm_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RenreVia_KeyDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RenreViaForm_MouseMove);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
