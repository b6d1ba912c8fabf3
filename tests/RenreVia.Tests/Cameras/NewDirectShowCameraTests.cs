using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.NewDirectShow;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The "DirectShow Cameras (New Code)" plug-in (RenreVia.Cameras.NewDirectShow): found as the
    /// program finds it, it lists the DirectShowLib stand-in's simulated webcam, opens it and
    /// previews it through the sample grabber in the chosen format, with its exposure and gain,
    /// frame rate, dropped frame count, property pages and capture to a file.
    /// </summary>
    [Collection("Registry")] // its capture menu test sets the program's capture folder, a persisted setting
    public class NewDirectShowCameraTests
    {
        private const string Description = "DirectShow Cameras (New Code)";

        /// <summary>A preview window that takes a while over every frame.</summary>
        private class SlowDisplay : IImageDisplay
        {
            public Point Location { get; set; }
            public Size Size { get; set; }

            public void DisplayFrame(FrameReference frameToDisplay)
            {
                Thread.Sleep(150);
                frameToDisplay.Dispose();
            }
        }

        /// <summary>Small monochrome frames with a short exposure, at the given frame rate.</summary>
        private static void SetFastMono(ICaptureProvider provider, string frameRate)
        {
            var controls = provider.CaptureControl;
            ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.ColourSpace)).Value = "MONO8";
            ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Resolution)).Value = "320x240";
            ((IExposurePropertyControl)controls.Find(CommonPropertyIDs.Exposure)).ExposureMs = 1; // 2^-10 s
            ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.FrameRate)).Value = frameRate;
        }

        /// <summary>Seconds between the frames the display shows next.</summary>
        private static double FrameInterval(CameraTestDisplay display)
        {
            display.Next();
            var watch = Stopwatch.StartNew();
            display.Next(skip: 4);
            return watch.Elapsed.TotalSeconds / 4;
        }

        [Fact]
        public void SimulatedWebcamStreamsTheSetFormatAndFollowsExposureAndGain()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("DirectShow Cameras (New Code)", out var dtd);
            try
            {
                Assert.Equal("Simulated Webcam", dtd.DeviceName);
                Assert.IsType<CaptureProvider>(provider);
                var controls = provider.CaptureControl;
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.ColourSpace)).Value = "RGB24";
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Resolution)).Value = "320x240";
                var exposure = (IExposurePropertyControl)controls.Find(CommonPropertyIDs.Exposure);
                exposure.ExposureMs = 8; // 2^-7 s
                ((IIntPropertyControl)controls.Find(CommonPropertyIDs.Gain)).Value = 0;
                provider.StartPreview();
                var dim = display.Next();
                Assert.Equal(320, dim.Width);
                Assert.Equal(240, dim.Height);
                Assert.Equal(3, dim.Planes);

                exposure.ExposureMs = 31; // 2^-5 s: four times the light
                var bright = display.Next();
                Assert.True(bright.Mean > dim.Mean + 30, $"exposure 2^-5 s gave mean {bright.Mean}, 2^-7 s {dim.Mean}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    
        [Fact]
        public void FrameRateControlListsTheWebcamsRatesAndPacesItsFrames()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open(Description, out _);
            try
            {
                SetFastMono(provider, "30.00");
                var rate = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.FrameRate);
                Assert.Equal(new[] { "30.00", "15.00", "10.00", "5.00" }, rate.AvailableValues);
                provider.StartPreview();
                var fast = FrameInterval(display);

                rate.Value = "5.00"; // the preview restarts in the slower format
                var slow = FrameInterval(display);
                Assert.Equal(5.0, provider.GetStatus(false).TargetFrameRate.Value, 1);
                Assert.True(fast < 0.1 && slow > 0.15, $"frame interval {fast:F3} s at 30 fps, {slow:F3} s at 5 fps");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void FramesTheDisplayIsTooSlowForAreDroppedByTheWebcamAndCounted()
        {
            var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == Description);
            var provider = enumerator.CreateCaptureProvider();
            provider.Initialize(new SlowDisplay());
            provider.OpenDevice(enumerator.GetDevices().Single());
            try
            {
                SetFastMono(provider, "30.00");
                provider.StartPreview();
                Thread.Sleep(1500); // about ten frames shown, each 150 ms: the frames due meanwhile are dropped
                var status = provider.GetStatus(false);
                Assert.Null(status.Message); // counted by the device, not estimated
                Assert.True(status.DroppedFrames > 10, $"{status.DroppedFrames} frames dropped");
                Assert.Equal(320 * 240, status.AverageFrameSize);
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void PropertyPagesOfFilterAndPinAreOfferedAndThePinsPageStopsThePreview()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open(Description, out _);
            try
            {
                SetFastMono(provider, "30.00");
                provider.StartPreview();
                display.Next();
                var items = ((CaptureProvider)provider).MakeMenuOptions();
                var filterPage = items.Single(i => i.Text == "Video Capture Filter");
                var pinPage = items.Single(i => i.Text == "Video Capture Pin");

                // The property frame is Windows' own (olepro32), which is not here: showing it
                // fails, and only what the code does around it runs.
                Assert.ThrowsAny<Exception>(() => filterPage.PerformClick());
                Assert.True(provider.Previewing);
                display.Next();
                Assert.ThrowsAny<Exception>(() => pinPage.PerformClick());
                Assert.False(provider.Previewing); // the pin's format can only change while stopped
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void CaptureWritesSerFramesOfTheSetFormat()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open(Description, out _);
            try
            {
                var controls = provider.CaptureControl;
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.ColourSpace)).Value = "RGB24";
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Resolution)).Value = "320x240";
                provider.StartPreview();
                display.Next();

                Assert.Equal(new[] { 320, 240, 8, 6 }, CameraTestDisplay.CaptureSer(provider, 6));
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void TheCaptureMenuNamesTheCaptureFileAndItsSettingsFileBeforeTheFirstFrame()
        {
            using (var model = Main.ApplicationTests.OpenModel(new Main.ApplicationTests.TestControlForm(), out _))
            {
                var camera = model.Cameras.First(c => c.CaptureProviderDescription == Description);
                model.SelectedCamera = camera;
                camera.Controls.ColourSpace.Value = "MONO8";
                camera.Controls.OutputFormat.Value = camera.Controls.OutputFormat.AvailableValues.First(v => v.ToUpperInvariant().Contains("SER"));
                camera.CaptureConfig = new UI.CaptureLimitConfiguration { CaptureLimitType = UI.CaptureLimitType.FrameLimited, CaptureLimitValue = 5 };
                Assert.True(camera.PrepareToCapture());
                camera.RunCapture(); // writes the capture settings file (on by default) beside the capture
                Main.ApplicationTests.RunToItsLimit(camera);
                Assert.True(File.Exists(model.LastFileNameProvider.GetCaptureSettingsFileName()));
                Assert.Equal(178 + 5 * (640 * 480 + 8), new FileInfo(model.GetLastCaptureFilename()).Length); // exactly the 5 frames
                var rate = System.Text.RegularExpressions.Regex.Match(camera.CaptureStatus.StatusText, @"([\d.]+) MB/sec").Groups[1].Value;
                Assert.InRange(double.Parse(rate, System.Globalization.CultureInfo.InvariantCulture), 0.01, 1000); // frame sizes are counted in bytes
                model.SelectedCamera = null;
            }
        }
    }
}
