using System;
using System.IO;
using System.Linq;
using System.Windows;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.FrameTransforms;
using RenreVia.FrameTransforms.LiveStacking;
using RenreVia.FrameTransforms.PolarAlignment;
using RenreVia.Models;
using RenreVia.UI;
using Application = RenreVia.Models.Application;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// The main window's toolbar and menu state. Each button works out its Enabled state from the
    /// model when read; MenusEnabled and Enabled are dependency properties the form watches to
    /// enable its menus and itself.
    /// </summary>
    public class RenreViaViewModel : DependencyObject
    {
        public static readonly DependencyProperty MenusEnabledProperty =
            DependencyProperty.Register("MenusEnabled", typeof(bool), typeof(RenreViaViewModel), new PropertyMetadata(true));

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled", typeof(bool), typeof(RenreViaViewModel), new PropertyMetadata(true));

        /// <summary>
        /// Zoom levels of the preview; "Fit" scales the frame to the window.
        /// </summary>
        public static readonly string[] ZoomLevels = { "Fit", "25%", "50%", "100%", "200%", "400%" };

        /// <summary>
        /// Targets offered in the target combo; any other name can be typed.
        /// </summary>
        public static readonly string[] Targets = { "Sun", "Moon", "Mercury", "Venus", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune" };

        private readonly Application _app;
        private bool _updatingChecks;

        public RenreViaViewModel(Application app)
        {
            _app = app;

            StartCaptureButton = new ToolbarButtonViewModel(() => Previewing && !Capturing && _app.SelectedCamera.CanCapture);
            StopCaptureButton = new ToolbarButtonViewModel(() => Capturing, b => _app.SelectedCamera?.StopCapture());
            PauseCaptureButton = new ToolbarButtonViewModel(() => _app.IsCameraSelected && _app.SelectedCamera.CanPause,
                b =>
                {
                    var camera = _app.SelectedCamera;
                    if (camera == null || !camera.CanPause) return;
                    camera.Paused = !camera.Paused;
                    b.Checked = camera.Paused;
                });
            SnapshotButton = new ToolbarButtonViewModel(() => Previewing && !Capturing && _app.SelectedCamera.CanStillCapture);
            SelectionAreaButton = new ToolbarButtonViewModel(() => Previewing,
                b => _app.Transforms.AreaSelection = b.Checked);
            CaptureDarkButton = new ToolbarButtonViewModel(() => _app.IsCameraSelected && !Capturing, b => CaptureDark());

            HistogramButton = TransformButton(HistogramTransformControl.TransformName);
            LiveStackButton = TransformButton(LiveStackTransform.TransformName);
            PolarAlignButton = TransformButton(PolarAlignTransform.TransformName);

            FocusScoresModel = new DropdownButtonViewModel(() => Previewing);
            TransformsDropDown = new ToolbarComboViewModel(() => Previewing);
            TransformsDropDown.SelectionChanged += (s, e) =>
            {
                if (!_updatingChecks && _app.Transforms.SelectedTransform?.Name != e.NewSelection)
                    _app.Transforms.SelectTransform(e.NewSelection);
            };

            PresetTargets = new ToolbarComboViewModel(null);
            PresetTargets.SetItems(Targets.Select(x => (INamed)new NamedItem(x)));
            PresetTargets.SelectionChanged += (s, e) => _app.TargetName = e.NewSelection;

            Zooms = new ToolbarComboViewModel(null);
            Zooms.SetItems(ZoomLevels.Select(x => (INamed)new NamedItem(x)));
            var zoom = Properties.Settings.Default.DefaultZoom;
            Zooms.SelectedItem = ZoomLevels[zoom >= 0 && zoom < ZoomLevels.Length ? zoom : 0];

            _app.Transforms.AvailableTransformsChanged += (s, e) => UpdateTransformLists();
            _app.Transforms.SelectedTransformChanged += (s, e) => UpdateTransformChecks();
            UpdateTransformLists();
            UpdateTransformChecks();
        }

        public bool MenusEnabled
        {
            get { return (bool)GetValue(MenusEnabledProperty); }
            set { SetValue(MenusEnabledProperty, value); }
        }

        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        public ToolbarButtonViewModel StartCaptureButton { get; }
        public ToolbarButtonViewModel StopCaptureButton { get; }
        public ToolbarButtonViewModel PauseCaptureButton { get; }
        public ToolbarButtonViewModel SnapshotButton { get; }
        public ToolbarButtonViewModel SelectionAreaButton { get; }
        public ToolbarButtonViewModel CaptureDarkButton { get; }
        public TransformToolbarButtonViewModel HistogramButton { get; }
        public TransformToolbarButtonViewModel LiveStackButton { get; }
        public TransformToolbarButtonViewModel PolarAlignButton { get; }
        public DropdownButtonViewModel FocusScoresModel { get; }
        public ToolbarComboViewModel TransformsDropDown { get; }
        public ToolbarComboViewModel PresetTargets { get; }
        public ToolbarComboViewModel Zooms { get; }

        /// <summary>
        /// Set by the main window: asks the user to cover the telescope and how many dark frames to
        /// take (its message and capture-length dialogs); null when cancelled.
        /// </summary>
        public Func<int?> AskDarkFrameCount { get; set; }

        private bool Previewing => _app.IsCameraSelected && _app.SelectedCamera.IsPreviewing;

        private bool Capturing => _app.IsCameraSelected && _app.SelectedCamera.Capturing;

        /// <summary>
        /// Capture > Capture Dark: captures the asked number of frames with the camera's settings as
        /// files that FrameLoader reads (the output format is put back afterwards), then stacks them
        /// into a master dark in the dark library (UI.DarkFrameCreator) and says where it went.
        /// </summary>
        private void CaptureDark()
        {
            var camera = _app.SelectedCamera;
            var frames = AskDarkFrameCount?.Invoke();
            if (camera == null || frames == null)
                return;
            var format = camera.Controls.OutputFormat;
            var oldFormat = format.Value;
            format.Value = OutputFormatChooser.GetAvailableOutputFormats().Where(x => x.CanReadExtension(x.Extension))
                .Select(x => x.Description).First(x => format.AvailableValues.Contains(x));
            camera.CaptureConfig = new CaptureLimitConfiguration
            {
                CaptureLimitType = CaptureLimitType.FrameLimited, CaptureLimitValue = frames.Value, SuppressCompletionNotification = true
            };
            if (!camera.PrepareToCapture())
            {
                format.Value = oldFormat;
                return;
            }
            var fileNameProvider = camera.CurrentFileNameProvider;
            EventHandler<CaptureEventArgs> onStopped = null;
            onStopped = (s, e) =>
            {
                if (e.CaptureEvent != CaptureEvents.CaptureStopped && e.CaptureEvent != CaptureEvents.CaptureCancelled)
                    return;
                _app.OnCaptureEvent -= onStopped;
                format.Value = oldFormat;
                if (e.CaptureEvent == CaptureEvents.CaptureCancelled)
                    return;
                // The capture's frames are the newest files of its folder.
                var files = new FileInfo(fileNameProvider.GetLastOutputFilename()).Directory
                    .GetFiles("*." + fileNameProvider.Extension).OrderByDescending(x => x.LastWriteTimeUtc);
                var gain = camera.Controls.Gain;
                var creator = new DarkFrameCreator(files, _app);
                creator.ProcessDarkFrames(frames.Value, camera.Controls.Exposure?.ExposureMs,
                    gain == null || gain.Type == ControlType.MultipleChoice ? null : (double?)gain.Value,
                    (double?)camera.GetControl(CommonPropertyIDs.Temperature)?.Value, camera.DeviceName,
                    camera.Controls.ColourSpace?.Value?.ToString(), camera.Controls.Resolution?.Value?.ToString(), false);
                // DarkFrame holds the planned name even when no frame could be read and nothing was saved.
                _app.ShowNotification(File.Exists(creator.DarkFrame)
                    ? new NotificationMessage($"Dark frame saved to {creator.DarkFrame}")
                    : new NotificationMessage("No dark frame was saved: the captured frames could not be read.", NotificationStatus.Error));
            };
            _app.OnCaptureEvent += onStopped;
            camera.RunCapture();
        }

        private TransformToolbarButtonViewModel TransformButton(string name)
        {
            return new TransformToolbarButtonViewModel(name,
                () => Previewing && !Capturing && _app.Transforms.IsTransformAvailable(name));
        }

        /// <summary>
        /// The filter combo lists the visible transforms that are not focus scores; the focus
        /// scores go in their own drop-down. Transforms with their own button are not visible.
        /// </summary>
        private void UpdateTransformLists()
        {
            TransformsDropDown.SetItems(_app.Transforms.Where(x => x.Visible && !x.IsFocusScore));
            var focusNames = _app.Transforms.Where(x => x.IsFocusScore).Select(x => x.Name).ToList();
            if (!focusNames.SequenceEqual(FocusScoresModel.Items.OfType<TransformToolbarButtonViewModel>().Select(x => x.FilterName)))
            {
                FocusScoresModel.Items.Clear();
                foreach (var name in focusNames)
                    FocusScoresModel.Items.Add(TransformButton(name));
            }
            UpdateTransformChecks();
        }

        private void UpdateTransformChecks()
        {
            var selected = _app.Transforms.SelectedTransform?.Name;
            foreach (var button in new[] { HistogramButton, LiveStackButton, PolarAlignButton }
                         .Concat(FocusScoresModel.Items.OfType<TransformToolbarButtonViewModel>()))
            {
                button.Checked = button.FilterName == selected;
            }
            FocusScoresModel.Checked = FocusScoresModel.Items.Any(x => x.Checked);
            // A transform chosen elsewhere (a button) shows the combo's first entry, "None",
            // without selecting it.
            _updatingChecks = true;
            TransformsDropDown.SelectedItem = TransformsDropDown.Items.Any(x => x.Name == selected)
                ? selected
                : TransformsDropDown.Items.FirstOrDefault()?.Name;
            _updatingChecks = false;
        }
    }
}
