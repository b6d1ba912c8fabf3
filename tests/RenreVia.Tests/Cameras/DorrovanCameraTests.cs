/*
 * Each test opens the simulated camera through CameraTestDisplay.Open, uses Plain to put every
 * frame-changing control at a known value, starts the preview, and compares the CameraFrameStats
 * that display.Next returns after each control change. Control lookups go either through a common
 * property id or, for controls without one (IRCutFilter, Denoise), through the control's canonical
 * name. Every test closes the provider in a finally block, so a failed assertion still stops the
 * preview and releases the device. Binning is only changed with the preview stopped and restarted.
 * The last test also captures three frames to a SER file and checks its header and length.
 */
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Dorrovan (The Imaging Source) plug-in over the TIS.Imaging stand-in's simulated camera:
    /// found by its DeviceEnumeratorClass attribute, listed, opened, previewed in the video format
    /// its colour space, resolution and binning controls pick, with its VCD gain applied.
    /// </summary>
    public class DorrovanCameraTests
    {
        /// <summary>
        /// A direct cast of whatever Find returns, so a control of another type fails with
        /// InvalidCastException.
        /// </summary>
        private static T Control<T>(ICaptureProvider provider, CommonPropertyIDs id) => (T)provider.CaptureControl.Find(id);

        /// <summary>
        /// Single throws when no control, or more than one control, of type T has that canonical
        /// name; the cast to IBasePropertyControl is needed because T carries no constraint.
        /// </summary>
        private static T Control<T>(ICaptureProvider provider, string name) =>
            provider.CaptureControl.GetControls().OfType<T>().Single(c => ((IBasePropertyControl)c).Name.CanonicalName == name);

        /// <summary>
        /// Sets every control that changes the frame (the camera reopens with the settings it was
        /// closed with): bin 1, the format, 2 ms, gain 0 by hand, brightness 0, no IR cut filter,
        /// no pan or tilt.
        /// </summary>
        private static void Plain(ICaptureProvider provider, string colourSpace, string resolution)
        {
            Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.Binning).Value = "1";
            Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.ColourSpace).Value = colourSpace;
            Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.Resolution).Value = resolution;
            Control<IExposurePropertyControl>(provider, CommonPropertyIDs.Exposure).ExposureMs = 2;
            var gain = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Gain);
            // Auto gain is switched off before the value is written, so the frame is made with
            // gain 0 and the later gain and auto-gain steps start from a known manual gain.
            gain.Automatic = false;
            gain.Value = 0;
            Control<IIntPropertyControl>(provider, CommonPropertyIDs.Brightness).Value = 0;
            Control<IDiscreteValuePropertyControl>(provider, "IRCutFilter").Value = "Off";
            Control<IIntPropertyControl>(provider, CommonPropertyIDs.Pan).Value = 0;
            Control<IIntPropertyControl>(provider, CommonPropertyIDs.Tilt).Value = 0;
        }

        [Fact]
        public void SimulatedCameraStreamsTheSetFormatAndFollowsGainAndBinning()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Dorrovan/Imaging Source Cameras", out var dtd);
            try
            {
                Assert.Equal("TIS Simulated Camera", dtd.DeviceName);
                Plain(provider, "RAW8", "1280x960");
                var gain = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Gain);
                provider.StartPreview();
                // With the default skip of 2, the frame returned was made after Plain's settings
                // took effect.
                var dim = display.Next();
                Assert.Equal(1280, dim.Width);
                Assert.Equal(960, dim.Height);
                Assert.Equal(1, dim.Planes);

                // Plain has already set Automatic to false, so this value is the gain actually
                // applied.
                gain.Value = 100;
                var bright = display.Next();
                Assert.True(bright.Mean > dim.Mean * 2, $"gain 100 gave mean {bright.Mean}, gain 0 {dim.Mean}");

                // Binning changes the frame size, so the preview is stopped, the control is set,
                // and the preview is restarted.
                provider.StopPreview("binning");
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "2";
                provider.StartPreview();
                var binned = display.Next();
                // Bin 2 halves each side of the 1280x960 format: 1280 / 2 = 640 and 960 / 2 = 480.
                Assert.Equal(640, binned.Width);
                Assert.Equal(480, binned.Height);
                Assert.Equal(2, binned.XBinning); // frames carry their binning
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void ExposureBrightnessIrCutDenoiseAndAutoGainChangeTheColourFrame()
        {
            var display = new CameraTestDisplay { SettleMs = 100 }; // a frame exposed before a change may still be on its way
            var provider = display.Open("Dorrovan/Imaging Source Cameras", out _);
            try
            {
                Plain(provider, "RGB24", "640x480");
                var denoise = Control<IDiscreteValuePropertyControl>(provider, "Denoise");
                denoise.Value = "Off";
                provider.StartPreview();
                var plain = display.Next();
                Assert.Equal(3, plain.Planes);
                // the driver's bottom-up RGB rows are shown the right way up: brighter at the bottom
                Assert.True(plain.CentroidY > 240, $"centroid at row {plain.CentroidY}");

                var exposure = Control<IExposurePropertyControl>(provider, CommonPropertyIDs.Exposure);
                // 8 ms is four times the 2 ms from Plain; the assertion below asks for at least
                // 2.5 times the mean.
                exposure.ExposureMs = 8;
                var longer = display.Next();
                var brightness = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Brightness);
                brightness.Value = 100;
                var brighter = display.Next();
                // Brightness goes back to 0 so the IR cut frame below differs from the longer
                // frame in the filter alone.
                brightness.Value = 0;
                Assert.True(longer.Mean > plain.Mean * 2.5 && brighter.Mean > longer.Mean + 80,
                    $"means: 2 ms {plain.Mean}, 8 ms {longer.Mean}, brightness 100 {brighter.Mean}");

                // the IR cut filter dims the scene; Denoise hides the sensor's hot pixels
                Control<IDiscreteValuePropertyControl>(provider, "IRCutFilter").Value = "On";
                var filtered = display.Next();
                // Denoise is compared against the filtered frame, so only the hot pixels it hides
                // lower the mean.
                denoise.Value = "High";
                var denoised = display.Next();
                Assert.True(filtered.Mean < longer.Mean * 0.8 && denoised.Mean < filtered.Mean - 1.5,
                    $"means: IR cut off {longer.Mean}, on {filtered.Mean}, denoised {denoised.Mean}");

                // Exposure returns to Plain's 2 ms, leaving auto gain as the only difference from
                // the plain frame; Next(4) waits more frames to give auto gain time to raise the
                // gain.
                exposure.ExposureMs = 2;
                Control<IIntPropertyControl>(provider, CommonPropertyIDs.Gain).Automatic = true;
                var auto = display.Next(4);
                Assert.True(auto.Mean > plain.Mean * 2, $"auto gain gave mean {auto.Mean}, gain 0 {plain.Mean}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void ResolutionPanAndTiltPickTheAreaCapturedToAFile()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Dorrovan/Imaging Source Cameras", out _);
            try
            {
                Plain(provider, "RAW8", "640x480");
                provider.StartPreview();
                var topLeft = display.Next();
                Assert.Equal(640, topLeft.Width);
                Assert.Equal(480, topLeft.Height);

                // the simulated scene brightens to the right and downwards
                var pan = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Pan);
                // Panning to the maximum moves the 640x480 window to the brighter right-hand side
                // of the scene.
                pan.Value = pan.Maximum;
                var right = display.Next();
                var tilt = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Tilt);
                tilt.Value = tilt.Maximum;
                var bottomRight = display.Next();
                Assert.True(right.Mean > topLeft.Mean * 1.5 && bottomRight.Mean > right.Mean * 1.2,
                    $"means: top left {topLeft.Mean}, panned {right.Mean}, panned and tilted {bottomRight.Mean}");

                // Expected header is width 640, height 480, 8 bits, 3 frames; CaptureSer also
                // checks the length: 178 + 3 × 307200 bytes + 3 × 8 stamp bytes = 921802.
                Assert.Equal(new[] { 640, 480, 8, 3 }, CameraTestDisplay.CaptureSer(provider, 3));
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
