using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Pelrolia plug-in over the pelroliacam.dll stand-in's simulated PELROLIA290M: found by its
    /// DeviceEnumeratorClass attribute, listed, opened and previewed at full sensor size in MONO8,
    /// with the hybrid gain control (conversion gain above x2) and the camera's 2x2 binning
    /// changing the frames; the region with its pan and tilt, flip, black level, cooler, fan and
    /// ST4 port each changing what the simulated camera does.
    /// </summary>
    public class PelroliaCameraTests
    {
        // The stand-in (stubs/native/pelroliacam) reports the fan level and the ST4 pulses it was given.
        [DllImport("libpelroliacam.so")] private static extern int PelroliaStubFan();
        [DllImport("libpelroliacam.so")] private static extern uint PelroliaStubST4(out uint direction, out uint ms);

        private static T Control<T>(ICaptureProvider provider, PropertyName name) where T : class, IBasePropertyControl =>
            provider.CaptureControl.GetControls().OfType<T>().First(c => c.Name == name);

        /// <summary>Opens the camera in MONO8 at 640x480 unbinned, 100 ms, gain x1, black level 0, no flip.</summary>
        private static ICaptureProvider OpenAt640(CameraTestDisplay display)
        {
            var provider = display.Open("Pelrolia Cameras", out _);
            Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace).Value = "MONO8";
            ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "1x1";
            ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
            ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 100;
            ((IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value = 100;
            Control<IntPropertyControl>(provider, ControlNames.BlackLevel).Value = 0;
            Control<DiscreteValuePropertyControl>(provider, ControlNames.Flip).Value = "None";
            // As the control form does: pan and tilt take their ranges from the new region size.
            provider.CaptureControl.Refresh();
            return provider;
        }

        [Fact]
        public void RegionPanAndTiltChooseThePartOfTheSensorAndCaptureWritesIt()
        {
            var display = new CameraTestDisplay();
            var provider = OpenAt640(display);
            try
            {
                var pan = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Pan);
                var tilt = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Tilt);
                provider.StartPreview(); // which centres the region
                pan.Value = 0;
                tilt.Value = 600; // tilt counts up from the bottom: 600 is the top of the sensor
                var topLeft = display.Next(skip: 4);
                pan.Value = 1280;
                var topRight = display.Next(skip: 4);
                tilt.Value = 0;
                var bottomRight = display.Next(skip: 4);

                Assert.Equal(new[] { 640, 480 }, new[] { bottomRight.Width, bottomRight.Height });
                // The simulated sky brightens to the right and downwards.
                Assert.True(topRight.Mean > topLeft.Mean * 1.3, $"right {topRight.Mean}, left {topLeft.Mean}");
                Assert.True(bottomRight.Mean > topRight.Mean * 1.08, $"bottom {bottomRight.Mean}, top {topRight.Mean}");
                Assert.Equal(new[] { 640, 480, 8, 3 }, CameraTestDisplay.CaptureSer(provider, 3));
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void BlackLevelLiftsTheFrameAndFlipMirrorsIt()
        {
            var display = new CameraTestDisplay();
            var provider = OpenAt640(display);
            try
            {
                var flip = Control<DiscreteValuePropertyControl>(provider, ControlNames.Flip);
                provider.StartPreview();
                var plain = display.Next(skip: 4);
                Control<IntPropertyControl>(provider, ControlNames.BlackLevel).Value = 20;
                var lifted = display.Next(skip: 4);
                flip.Value = "Horiz";
                var horizontal = display.Next(skip: 4);
                flip.Value = "Vert";
                var vertical = display.Next(skip: 4);

                // Black level is in 8-bit steps.
                Assert.InRange(lifted.Mean - plain.Mean, 19, 20.5);
                Assert.InRange(horizontal.CentroidX + lifted.CentroidX, 638.9, 639.1);
                Assert.InRange(horizontal.CentroidY - lifted.CentroidY, -0.1, 0.1);
                Assert.InRange(vertical.CentroidY + lifted.CentroidY, 478.9, 479.1);
                Assert.InRange(vertical.CentroidX - lifted.CentroidX, -0.1, 0.1);
                Assert.True(lifted.CentroidX > 322 && lifted.CentroidY > 241, $"centroid {lifted.CentroidX}, {lifted.CentroidY}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void CoolerDrivesTheSensorTemperatureAndRunsTheFanFull()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Pelrolia Cameras", out _);
            try
            {
                var cooler = Control<DiscreteValuePropertyControl>(provider, ControlNames.Cooler);
                var target = Control<DoublePropertyControl>(provider, ControlNames.TargetTemperature);
                var fan = Control<DiscreteValuePropertyControl>(provider, ControlNames.Fan);
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 100;
                provider.StartPreview(); // the fan is set on a running camera

                cooler.Value = "Off";
                fan.Value = "Slow";
                Assert.Equal(1, PelroliaStubFan());
                target.Value = 30;
                cooler.Value = "On";
                fan.Value = "Off"; // with the cooler on the fan stays at full
                Assert.Equal(2, PelroliaStubFan());

                CameraTestDisplay.AssertCoolerDrivesTemperature(provider);
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void ST4GuidePulsesReachTheCamerasGuidePort()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Pelrolia Cameras", out _);
            try
            {
                var st4 = provider.CaptureControl.GetControls().OfType<IST4GuideControl>().Single();
                var count = PelroliaStubST4(out _, out _);
                st4.GuideOn(GuideDirection.East, 300);
                Assert.Equal(count + 1, PelroliaStubST4(out var direction, out var ms));
                Assert.Equal(new uint[] { 2, 300 }, new[] { direction, ms });
                st4.GuideOn(GuideDirection.South, 120);
                PelroliaStubST4(out direction, out ms);
                Assert.Equal(new uint[] { 1, 120 }, new[] { direction, ms });
                st4.GuideOff(); // a 1 ms pulse north
                Assert.Equal(count + 3, PelroliaStubST4(out direction, out ms));
                Assert.Equal(new uint[] { 0, 1 }, new[] { direction, ms });
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void SimulatedCameraStreamsTheSetSizeFollowsGainAndBinningAndReopensWithItsGain()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Pelrolia Cameras", out var dtd);
            try
            {
                Assert.Equal("PELROLIA290M", dtd.DeviceName);
                // The last session's settings come back from the saved profile: start from full frame.
                var binning = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning);
                binning.Value = "1x1";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "1920x1080";
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 100;
                Control<IntPropertyControl>(provider, ControlNames.BlackLevel).Value = 0;
                var gain = (IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 100;
                provider.StartPreview();
                var dim = display.Next(skip: 6);
                Assert.Equal(new[] { 1920, 1080, 8, 1 }, new[] { dim.Width, dim.Height, dim.BitDepth, dim.XBinning });

                gain.Value = 400;
                var bright = display.Next(skip: 6);
                Assert.True(bright.Mean > dim.Mean * 3, $"gain 400 gave mean {bright.Mean}, gain 100 {dim.Mean}");

                binning.Value = "2x2";
                var binned = display.Next();
                Assert.Equal(new[] { 960, 540, 2 }, new[] { binned.Width, binned.Height, binned.XBinning });
                binning.Value = "1x1";
                var unbinned = display.Next();
                Assert.Equal(new[] { 1920, 1080 }, new[] { unbinned.Width, unbinned.Height });

                // The camera reopens with the gain it was closed with.
                CameraTestDisplay.Close(provider);
                provider = new CameraTestDisplay().Open("Pelrolia Cameras", out _);
                Assert.Equal(400, ((IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value);
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
