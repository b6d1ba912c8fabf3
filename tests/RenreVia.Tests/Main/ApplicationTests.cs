/*
 * Exercises the application model end to end against the test camera plug-in: camera listing,
 * opening on selection, frame- and time-limited captures with pause, cancel and deletion, capture
 * sequences, dark capture and default profiles. OpenModel gives each test a model with its own
 * temporary capture folder. RunToItsLimit polls progress, which is what ends a limited capture, so
 * the capture tests poll before they check files or events. Each test opens a camera by selecting
 * it and closes it by setting SelectedCamera to null before the model is disposed, and persisted
 * settings a test changes are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Models;
using RenreVia.UI;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace RenreVia.Tests.Main
{
    /// <summary>
    /// The program's model built as the main window builds it (RenreViaForm's constructor), with
    /// the program's preview panel (measuring its frames) and test doubles for the main window and
    /// the camera settings panel, which is WPF.
    /// </summary>
    [Collection("Registry")] // the capture folder is a persisted setting; runs alone, so also apart from FakeCameraTests, which clears the fake cameras' saved state
    public class ApplicationTests
    {
        /// <summary>
        /// Minimal window for the model: a zero handle and a settable Enabled flag.
        /// </summary>
        private class TestWindow : IEnablableWindow
        {
            public IntPtr Handle => IntPtr.Zero;
            public bool Enabled { get; set; } = true;
        }

        /// <summary>
        /// Records what the model does to the control panel. InitControls keeps the device name and
        /// CaptureControl, and ClearControls sets Shown back to null; tests read these to see when
        /// controls were shown or cleared. WriteControlState writes a small file so that
        /// settings-file paths exist on disk.
        /// </summary>
        internal class TestControlForm : IControlForm
        {
            public int Width { get; set; }
            public double AutoHidePortion { get; set; }
            public event EventHandler DockStateChanged;
            public DockState DockState { get; set; }
            public void Show(DockPanel dockPanel1) { }
            public string ActiveProfileName { get; set; }
            public bool ItemsEnabled { get; set; }
            public void WriteControlState(string filename) => File.WriteAllText(filename, "settings");
            public string Shown;
            public CaptureControl Control;
            public void InitControls(CaptureControl captureControl, string deviceName) { Shown = deviceName; Control = captureControl; }
            public void ClearControls() => Shown = null;
        }

        /// <summary>
        /// The model as the main window builds it, with the program's preview panel and a new capture
        /// folder, so that the Capture menu's own PrepareToCapture() (with its folder check) names
        /// the files.
        /// </summary>
        internal static RenreVia.Models.Application OpenModel(TestControlForm controlForm, out string captureFolder)
        {
            var model = new RenreVia.Models.Application(new TestWindow());
            model.Initialize(new Cameras.CameraTestDisplay(model), controlForm, false);
            // A GUID-named folder per call keeps each test's captures apart, so file counts in one
            // test are not affected by another.
            captureFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rv-app-" + Guid.NewGuid().ToString("N"))).FullName;
            model.CaptureFolder = captureFolder;
            return model;
        }

        /// <summary>
        /// Runs the capture to its frame or time limit, where the main window's timer stops it
        /// (30 s at most).
        /// </summary>
        internal static void RunToItsLimit(Camera camera)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // Polls GetProgressInfo as the main window's timer would, every 20 ms. The 30 s
            // deadline makes a capture that never reaches its limit fail the caller's next
            // assertion instead of hanging the run.
            while (camera.Capturing && DateTime.UtcNow < deadline)
            {
                ((ICamera)camera).GetProgressInfo();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void CamerasListsTheDevicesOfThePlugInsInTheProgramFolder()
        {
            using (var model = OpenModel(new TestControlForm(), out _))
            {
                var cameras = model.Cameras;

                // 016's fake cameras carry [assembly: DeviceEnumeratorClass(...)] and sit in bin/
                var fake = cameras.Where(c => c.CaptureProviderDescription == "Test Cameras").Select(c => c.DeviceName).ToList();
                // Names are compared as an ordered sequence, so the three fake cameras must be
                // listed in exactly this order.
                Assert.Equal(new[] { "Test Camera 1 (Deep Sky)", "Test Camera 2 (High Speed)", "Test Camera 3 (Resolution Test)" }, fake);
                Assert.False(model.IsCameraSelected);
                Assert.Equal(3, model.MakeMenuOptions().Count); // filter wheel, mount, focuser
            }
        }
    
        [Fact]
        public void SelectingACameraOpensItsPreviewAndShowsItsControls()
        {
            var controlForm = new TestControlForm();
            using (var model = new RenreVia.Models.Application(new TestWindow()))
            {
                var preview = new Cameras.CameraTestDisplay(model);
                model.Initialize(preview, controlForm, false);
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");

                // Selecting opens the device, starts its preview and hands its controls to the
                // control form under its device name.
                model.SelectedCamera = camera;
                Assert.True(camera.IsOpen);
                Assert.True(camera.IsPreviewing);
                Assert.Equal(camera.DeviceName, controlForm.Shown);
                Assert.NotEmpty(camera.Controls);
                Assert.True(preview.Next().Width > 0); // frames reach the preview panel

                // Clearing the selection closes the camera and clears the control form.
                model.SelectedCamera = null;
                Assert.False(camera.IsOpen);
                Assert.Null(controlForm.Shown);
            }
        }

        [Fact]
        public void FrameLimitedCaptureAtALimitedRateWritesASerFileAndCountsPausedFramesAsDropped()
        {
            string path;
            var events = new List<CaptureEvents>();
            using (var model = OpenModel(new TestControlForm(), out _))
            {
                // Events may be raised off the test thread, so each add is made under the list's
                // lock.
                model.OnCaptureEvent += (s, e) => { lock (events) events.Add(e.CaptureEvent); };
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                model.SelectedCamera = camera;
                camera.Controls.Exposure.ExposureMs = 10;
                camera.Controls.ColourSpace.Value = "MONO8";
                camera.Controls.OutputFormat.Value = camera.Controls.OutputFormat.AvailableValues.First(v => v.ToUpperInvariant().Contains("SER"));
                // The frame rate limit is found by its control type rather than its display name.
                camera.Controls.First(c => c.RawControl is FrameRateLimitControl).Value = "2 fps";

                camera.CaptureConfig = new CaptureLimitConfiguration { CaptureLimitType = CaptureLimitType.FrameLimited, CaptureLimitValue = 6 };
                Assert.True(camera.PrepareToCapture());
                camera.RunCapture();
                camera.Paused = true; // frames made while paused are dropped, and counted
                // At 2 fps, the 1.6 s pause spans about three frame intervals, and the check below
                // asks that at least two of them be counted as dropped while none are captured.
                var pausedAt = camera.GetStatus(false);
                System.Threading.Thread.Sleep(1600);
                var paused = camera.GetStatus(false);
                camera.Paused = false;
                var resumed = DateTime.UtcNow;
                RunToItsLimit(camera);

                Assert.False(camera.Capturing);
                Assert.Equal(pausedAt.CapturedFrames, paused.CapturedFrames);
                Assert.True(paused.DroppedFrames >= pausedAt.DroppedFrames + 2, $"dropped {pausedAt.DroppedFrames} -> {paused.DroppedFrames}");
                // 10 ms exposures (unlimited, 6 frames take under 1 s here) limited to 2 frames a
                // second: the 5 or 6 frames after resuming are at least 4 intervals of 0.5 s apart
                Assert.True(DateTime.UtcNow - resumed > TimeSpan.FromSeconds(1.9), $"{DateTime.UtcNow - resumed}");
                var flow = new[] { CaptureEvents.CaptureStarted, CaptureEvents.CapturePaused, CaptureEvents.CaptureResumed, CaptureEvents.CaptureStopped };
                // Only the four flow events are kept, in arrival order, so other event kinds do
                // not affect the comparison.
                Assert.Equal(flow, events.Where(flow.Contains).ToArray());
                Assert.Equal(6, camera.CaptureStatus.CapturedFrames); // the status after the capture gives its frames
                Assert.StartsWith("Captured : 6 frames", camera.CaptureStatus.StatusText);
                path = model.GetLastCaptureFilename();
                model.SelectedCamera = null;
                Assert.False(camera.IsOpen);
            }

            // Reads the SER header: a 14-byte file ID, then three Int32 fields skipped, then
            // width, height, bit depth and frame count. Width and height are read as long so that
            // the size product cannot overflow. The expected length is the 178-byte header, plus
            // one byte per pixel for each 8-bit frame, plus an 8-byte timestamp per frame; for
            // example, six 100x100 frames give 178 + 60000 + 48 = 60226.
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                Assert.Equal("LUCAM-RECORDER", Encoding.ASCII.GetString(r.ReadBytes(14)));
                r.ReadBytes(12);
                long width = r.ReadInt32(), height = r.ReadInt32();
                Assert.Equal(8, r.ReadInt32());
                var frames = r.ReadInt32();
                Assert.Equal(6, frames);
                Assert.Equal(178 + frames * width * height + frames * 8L, r.BaseStream.Length);
            }
        }

        [Fact]
        public void TimeLimitedCaptureSnapshotCancelAndDeleteLastCaptureWriteAndRemoveTheirFiles()
        {
            var events = new List<CaptureEvents>();
            // Derives the settings-file name for a given capture path in the same way the program
            // does; the snapshot check uses it.
            Func<string, string> settingsFile = f => new ExactFileNameProvider(f).GetCaptureSettingsFileName();
            // Writing camera settings files is a persisted option, so it is forced on for this
            // test and its earlier value is put back in finally.
            var wasOn = RenreVia.Properties.Settings.Default.CreateCameraSettingsFile;
            RenreVia.Properties.Settings.Default.CreateCameraSettingsFile = true;
            try
            {
                using (var model = OpenModel(new TestControlForm(), out var dir))
                {
                    // The preferred still format is stored with or without a leading dot, and Trim
                    // makes the extension uniform.
                    var snap = Path.Combine(dir, "snap." + RenreVia.Properties.Settings.Default.PreferredStillFileFormat.Trim('.'));
                    model.OnCaptureEvent += (s, e) => { lock (events) events.Add(e.CaptureEvent); };
                    var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                    model.SelectedCamera = camera;
                    camera.Controls.Exposure.ExposureMs = 10;
                    camera.Controls.ColourSpace.Value = "MONO8";
                    camera.Controls.OutputFormat.Value = camera.Controls.OutputFormat.AvailableValues.First(v => v.ToUpperInvariant().Contains("SER"));

                    camera.CaptureConfig = new CaptureLimitConfiguration { CaptureLimitType = CaptureLimitType.TimeLimited, CaptureLimitValue = 1 };
                    Assert.True(camera.PrepareToCapture());
                    var started = DateTime.UtcNow;
                    camera.RunCapture();
                    RunToItsLimit(camera);
                    Assert.False(camera.Capturing);
                    // The lower bound of 1 s is the time limit itself; the upper bound only allows
                    // for start-up and polling delay.
                    Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 1, 10);
                    string timed = model.GetLastCaptureFilename(), timedSettings = model.LastFileNameProvider.GetCaptureSettingsFileName();
                    Assert.True(File.Exists(timed) && File.Exists(timedSettings), "capture and its settings file");
                    Assert.True(model.CanDeleteLastOutput);
                    model.DeleteLastOutput(); // Delete last capture removes both
                    Assert.False(File.Exists(timed) || File.Exists(timedSettings));
                    Assert.False(model.CanDeleteLastOutput);

                    Assert.True(camera.CaptureSingleFrameTo(snap));
                    Assert.True(new FileInfo(snap).Length > 0 && File.Exists(settingsFile(snap))); // a still of the preferred format

                    // A frame limit far beyond what 0.5 s can produce keeps this capture running
                    // until it is cancelled.
                    camera.CaptureConfig = new CaptureLimitConfiguration { CaptureLimitType = CaptureLimitType.FrameLimited, CaptureLimitValue = 100000 };
                    Assert.True(camera.PrepareToCapture());
                    camera.RunCapture();
                    System.Threading.Thread.Sleep(500);
                    camera.CancelCapture(); // a cancelled capture leaves no files
                    Assert.False(camera.Capturing);
                    // After the cancel, only the snapshot and its settings file remain: the timed
                    // capture was deleted and the cancelled capture left nothing behind.
                    Assert.Equal(new[] { snap, settingsFile(snap) }.OrderBy(f => f), Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f));
                    // Order required: the timed capture starts and stops, the snapshot starts and
                    // finishes, then the third capture starts and is cancelled.
                    var flow = new[] { CaptureEvents.CaptureStarted, CaptureEvents.CaptureStopped, CaptureEvents.Snapshot, CaptureEvents.SnapshotFinished, CaptureEvents.CaptureStarted, CaptureEvents.CaptureCancelled };
                    Assert.Equal(flow, events.Where(flow.Contains).ToArray());
                    model.SelectedCamera = null;
                }
            }
            finally
            {
                RenreVia.Properties.Settings.Default.CreateCameraSettingsFile = wasOn;
            }
        }

        [Theory]
        [InlineData(CaptureLimitType.FrameLimited, 3)]
        [InlineData(CaptureLimitType.SingleFrame, 1)] // each step a snapshot
        public void ACaptureSequenceWritesAFilePerStepAndReportsCompletionOnlyAfterTheLast(CaptureLimitType limitType, int frames)
        {
            var notices = new List<string>();
            // Incremented on the event's thread with Interlocked and read by the polling loop
            // below.
            var stops = 0;
            using (var model = OpenModel(new TestControlForm(), out var dir))
            {
                model.Notification += (s, e) => { lock (notices) notices.Add(e.Message.MessageText); };
                model.OnCaptureEvent += (s, e) => { if (e.CaptureEvent == CaptureEvents.CaptureStopped) System.Threading.Interlocked.Increment(ref stops); };
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                model.SelectedCamera = camera;
                camera.Controls.Exposure.ExposureMs = 10;
                camera.Controls.ColourSpace.Value = "MONO8";
                camera.Controls.OutputFormat.Value = camera.Controls.OutputFormat.AvailableValues.First(v => v.ToUpperInvariant().Contains("SER"));
                // Maximum removes the rate limit, so each step finishes quickly after its frames.
                camera.Controls.First(c => c.RawControl is FrameRateLimitControl).Value = "Maximum";

                // A sequence count of 3 asks for three steps; the loop counts it down between
                // steps.
                camera.CaptureConfig = new CaptureLimitConfiguration { CaptureLimitType = limitType, CaptureLimitValue = frames, CaptureSequenceCount = 3 };
                var completedBefore = new List<int>();
                var steps = 0;
                do
                {
                    // Every step after the first waits and then decrements the count before
                    // preparing. The first step runs with the count as it was set.
                    if (steps++ > 0)
                    {
                        System.Threading.Thread.Sleep(1100); // the sequence interval: capture names go by the second
                        camera.CaptureConfig.CaptureSequenceCount--; // as the main window's sequence step does
                    }
                    Assert.True(camera.PrepareToCapture());
                    camera.RunCapture();
                    var deadline = DateTime.UtcNow.AddSeconds(30);
                    // Waits until this step's CaptureStopped has been counted, so stops equals
                    // steps when the step is over.
                    while (stops < steps && DateTime.UtcNow < deadline)
                    {
                        ((ICamera)camera).GetProgressInfo(); // stops each step at its frame limit
                        System.Threading.Thread.Sleep(20);
                    }
                    Assert.Equal(steps, stops); // the main window steps the sequence on when the capture stops
                    // Records, step by step, how many completion notices had been raised so far.
                    lock (notices)
                        completedBefore.Add(notices.Count(n => n.StartsWith("Capture complete.")));
                } while (((ICamera)camera).MoreInSequence() && steps < 10);

                // MoreInSequence must end the loop after the third step; the cap of 10 only bounds
                // the loop if it never does.
                Assert.Equal(3, steps);
                // One capture file per step, not counting the CameraSettings files.
                Assert.Equal(3, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Count(f => !f.Contains("CameraSettings")));
                if (limitType == CaptureLimitType.FrameLimited)
                    Assert.Equal(new[] { 0, 0, 1 }, completedBefore);
                Assert.Equal(CaptureLimitType.Unlimited, camera.CaptureConfig.CaptureLimitType); // the next manual capture is unlimited
                model.SelectedCamera = null;
            }
        }

        [Fact]
        public void CaptureDarkStacksTheAskedFramesIntoADarkInTheDarkLibrary()
        {
            var notices = new List<string>();
            using (var model = OpenModel(new TestControlForm(), out var folder))
            {
                model.Notification += (s, e) => { lock (notices) notices.Add(e.Message.MessageText); };
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                model.SelectedCamera = camera;
                camera.Controls.Exposure.ExposureMs = 10;
                camera.Controls.ColourSpace.Value = "MONO8";
                camera.Controls.OutputFormat.Value = camera.Controls.OutputFormat.AvailableValues.First(v => v.ToUpperInvariant().Contains("SER"));
                // Found by display name. Random frames make the stacked mean differ from any
                // single frame, which the last assertion relies on.
                var noise = camera.Controls.First(c => c.DisplayName == "Random Noise");
                noise.Value = 20; // so that the frames differ
                // Capture > Capture Dark as the main window joins it, its dialogs answering 4 frames
                var viewModel = new RenreVia.ViewModels.RenreViaViewModel(model) { AskDarkFrameCount = () => 4 };
                // The frame count comes from AskDarkFrameCount, which answers 4. The button is
                // disabled as soon as the dark capture starts.
                Assert.True(viewModel.CaptureDarkButton.Enabled);
                viewModel.CaptureDarkButton.Action();
                Assert.False(viewModel.CaptureDarkButton.Enabled);
                RunToItsLimit(camera);
                Assert.False(camera.Capturing);
                Assert.Contains("SER", ((string)camera.Controls.OutputFormat.Value).ToUpperInvariant()); // put back

                // The individual dark frames are read back as PNGs from the folder of the last
                // output file.
                var frames = new FileInfo(model.LastFileNameProvider.GetLastOutputFilename()).Directory.GetFiles("*.png")
                    .Select(f => FrameLoader.Load(f.FullName).ToBytes()).ToList();
                Assert.Equal(4, frames.Count);
                // Single requires exactly one file anywhere under the capture folder whose name
                // records 4 frames.
                var dark = Directory.GetFiles(folder, "dark_4_frames_*", SearchOption.AllDirectories).Single();
                // in the folder that the dark subtraction control browses for this camera's settings
                Assert.Equal(camera.GetDarkLibraryFolder().TrimEnd('/'), Path.GetDirectoryName(dark));
                Assert.StartsWith("Dark frame saved to", notices.Last()); // not followed by the plain capture's notice
                Assert.EndsWith(Path.GetFileName(dark), notices.Last());
                // The expected dark is the per-pixel integer mean: the byte sum over the four
                // frames, divided by 4 and truncated. For example, 10, 11, 12 and 12 give 45 / 4 =
                // 11.
                var mean = frames[0].Select((_, i) => (byte)(frames.Sum(f => f[i]) / 4)).ToArray();
                Assert.Equal(mean, FrameLoader.Load(dark).ToBytes());
                Assert.NotEqual(frames[0], mean);
                // Reset before the camera closes, because closing saves its control state and
                // later tests open the same camera.
                noise.Value = 0;
                model.SelectedCamera = null;
            }
        }

        [Fact]
        public void TheDefaultProfileOfACameraIsAppliedWhenItOpens()
        {
            // A GUID-based name keeps this profile from clashing with profiles saved by other
            // runs.
            var name = "Default" + Guid.NewGuid().ToString("N");
            var controlForm = new TestControlForm();
            using (var model = OpenModel(controlForm, out _))
            {
                var camera = model.Cameras.First(c => c.DeviceName == "Test Camera 1 (Deep Sky)");
                // Any existing default for this camera is remembered, so that finally can restore
                // it or, if there was none, remove the entry and save.
                var had = model.Settings.DefaultProfilesByCamera.TryGetValue(camera.DeviceName, out var old);
                try
                {
                    model.SelectedCamera = camera;
                    camera.Controls.Exposure.ExposureMs = 25;
                    controlForm.Control.SaveCaptureProfile(name); // as the profile panel's Save does
                    camera.Controls.Exposure.ExposureMs = 10;
                    model.SelectedCamera = null; // closes with 10 ms saved as its state
                    CaptureProfilesModel.SetDefaultProfile(camera.DeviceName, name); // as its Set Default does (and saves)

                    // Reopening must apply the default profile's 25 ms over the 10 ms state saved
                    // when the camera closed.
                    model.SelectedCamera = camera;
                    Assert.True(camera.IsPreviewing);
                    Assert.Equal(25, camera.Controls.Exposure.ExposureMs, 3);
                    Assert.Equal(name, controlForm.ActiveProfileName);
                    Assert.Equal(name, model.Settings.DefaultProfilesByCamera[camera.DeviceName]); // kept, as it loaded and previews
                    model.SelectedCamera = null;
                }
                finally
                {
                    if (had)
                        CaptureProfilesModel.SetDefaultProfile(camera.DeviceName, old);
                    else if (model.Settings.DefaultProfilesByCamera.Remove(camera.DeviceName))
                        model.Settings.Save();
                    // The profile saved by this test is deleted whether or not the assertions
                    // passed.
                    CaptureProfilesModel.Delete(name);
                }
            }
        }
    }
}
