using System.Diagnostics;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The BriroBex (i-Nova) plug-in over the i-Nova device assembly and its native SDK stand-in's
    /// simulated camera: found by its DeviceEnumeratorClass attribute, listed, opened, previewed
    /// in the bit depth and binning its controls pick, with its analogue gain applied; its region
    /// moved over the scene by pan and tilt, its black level, its frame timing (horizontal blank and
    /// pixel clock), its warming sensor and a capture to a file.
    /// </summary>
    public class BriroBexCameraTests
    {
        [Fact]
        public void SimulatedCameraStreamsTheSetFormatFollowsGainAndBinningAndReopensWithItsGain()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("briroBex Cameras", out var dtd);
            try
            {
                Assert.Equal("i-Nova Simulated Camera (MT9M034M)", dtd.DeviceName);
                // Control values are remembered between sessions, so the starting format is set.
                var colourSpace = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.ColourSpace);
                var binning = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning);
                colourSpace.Value = "MONO8";
                binning.Value = "1x1";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "1280x960";
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 20;
                var gain = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                provider.StartPreview();
                // Starting sets the camera's default gain, so the control's value is applied after.
                gain.Value = 100;
                ((IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.BlackLevel)).Value = 0;
                var dim = display.Next(10);
                Assert.Equal(1280, dim.Width);
                Assert.Equal(960, dim.Height);
                Assert.Equal(8, dim.BitDepth);

                gain.Value = 800;
                // Frames already read out with the old gain are still on their way.
                var bright = display.Next(10);
                Assert.True(bright.Mean > dim.Mean * 4, $"gain 800 gave mean {bright.Mean}, gain 100 {dim.Mean}");

                provider.StopPreview("format");
                colourSpace.Value = "MONO16";
                binning.Value = "2x2";
                provider.StartPreview();
                var binned = display.Next();
                Assert.Equal(new[] { 640, 480, 16, 2 }, new[] { binned.Width, binned.Height, binned.BitDepth, binned.XBinning });
                Assert.True(binned.Mean > bright.Mean * 100, $"16-bit mean {binned.Mean}, 8-bit {bright.Mean}");
                Assert.Equal(800, gain.Value); // kept across the restart, though the camera sets its default as it starts

                // The camera reopens with the gain it was closed with, once it runs.
                gain.Value = 768;
                CameraTestDisplay.Close(provider);
                provider = new CameraTestDisplay().Open("briroBex Cameras", out _);
                provider.StartPreview();
                Assert.Equal(768, ((IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value);
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void PanAndTiltMoveTheRegionBlackLevelLiftsItAndCaptureWritesIt()
        {
            var display = new CameraTestDisplay { SettleMs = 300 };
            var provider = display.Open("briroBex Cameras", out _);
            try
            {
                var controls = provider.CaptureControl;
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.ColourSpace)).Value = "MONO8";
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Binning)).Value = "1x1";
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
                ((IExposurePropertyControl)controls.Find(CommonPropertyIDs.Exposure)).ExposureMs = 20;
                var pan = (IIntPropertyControl)controls.Find(CommonPropertyIDs.Pan);
                var tilt = (IIntPropertyControl)controls.Find(CommonPropertyIDs.Tilt);
                pan.Value = 0;
                tilt.Value = 0;
                provider.StartPreview();
                // Starting sets the camera's default gain and black level, so these are set after.
                ((IIntPropertyControl)controls.Find(CommonPropertyIDs.Gain)).Value = 500;
                var black = (IIntPropertyControl)controls.Find(CommonPropertyIDs.BlackLevel);
                black.Value = 0;
                var corner = display.Next(3);
                Assert.Equal(640, corner.Width);
                Assert.Equal(480, corner.Height);

                // The simulated scene brightens towards its bottom right corner.
                pan.Value = 640;
                var right = display.Next(3);
                Assert.True(right.Mean > corner.Mean * 1.3, $"panned mean {right.Mean}, corner {corner.Mean}");
                tilt.Value = 480;
                var bottomRight = display.Next(3);
                Assert.True(bottomRight.Mean > right.Mean * 1.15, $"tilted mean {bottomRight.Mean}, panned {right.Mean}");

                // Black level 100 adds 800 of 4095 to each 12-bit value: 50 in 8 bits.
                black.Value = 100;
                var lifted = display.Next(3);
                Assert.InRange(lifted.Mean - bottomRight.Mean, 45, 55);

                Assert.Equal(new[] { 640, 480, 8, 5 }, CameraTestDisplay.CaptureSer(provider, 5));
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void HorizontalBlankAndPixelClockSetTheFrameRateAndTheSensorWarms()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("briroBex Cameras", out _);
            try
            {
                var controls = provider.CaptureControl;
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.ColourSpace)).Value = "MONO8";
                var binning = (IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Binning);
                binning.Value = "1x1";
                ((IDiscreteValuePropertyControl)controls.Find(CommonPropertyIDs.Resolution)).Value = "1280x960";
                // Binned frames are small enough to be measured faster than the camera makes them.
                binning.Value = "2x2";
                ((IExposurePropertyControl)controls.Find(CommonPropertyIDs.Exposure)).ExposureMs = 1;
                var hb = (IIntPropertyControl)controls.GetControls().Single(c => c.Name == ControlNames.HorizontalBlank);
                var clock = (IIntPropertyControl)controls.GetControls().Single(c => c.Name == ControlNames.PixelClock);
                // With automatic blanking the plug-in tunes the blank itself.
                hb.Automatic = false;
                hb.Value = 5000;
                clock.Value = 40;
                provider.StartPreview();
                var temperature = (IDoubleReadOnlyPropertyControl)controls.Find(CommonPropertyIDs.Temperature);
                var coolest = temperature.Value;

                // A frame takes (rows + vertical blank) x (row width + horizontal blank) pixel clocks.
                var slow = FrameMs(display);
                // The blank is compared at the slowest clock, so even the short blank's frames take
                // longer than the host needs to handle one.
                clock.Value = 20;
                var slowest = FrameMs(display);
                hb.Value = 200;
                var fast = FrameMs(display);
                // The blank is left to the plug-in again for the next session, whatever is asserted.
                hb.Automatic = true;
                Assert.True(slowest > slow * 1.6, $"{slowest} ms a frame at 20 MHz, {slow} ms at 40 MHz");
                Assert.True(slowest > fast * 2, $"{slowest} ms a frame with blank 5000, {fast} ms with blank 200");
                Assert.True(temperature.Value > coolest + 0.5, $"sensor at {temperature.Value} C, {coolest} C at start");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        /// <summary>Milliseconds between frames made with the current settings.</summary>
        private static double FrameMs(CameraTestDisplay display)
        {
            display.Next(3);
            var watch = Stopwatch.StartNew();
            display.Next(8);
            return watch.Elapsed.TotalMilliseconds / 8;
        }
    }
}
