using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Starlight Xpress plug-in over the SxUsb.dll stand-in's simulated H694: found by its
    /// DeviceEnumeratorClass attribute, listed by model, opened and previewed at the sensor size
    /// in 16-bit mono, with the exposure timed by the camera's timer changing the frames; the
    /// capture area with its pan and tilt, the interlace handling (the plug-in counts the H694's
    /// model code as interlaced) and the cooler each changing what the simulated camera does.
    /// </summary>
    public class StarlightXpressCameraTests
    {
        private static T Control<T>(ICaptureProvider provider, PropertyName name) where T : class, IBasePropertyControl =>
            provider.CaptureControl.GetControls().OfType<T>().First(c => c.Name == name);

        [Fact]
        public void AreaPanTiltAndInterlaceHandlingShapeTheFrameAndCaptureWritesIt()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("StarlightXpress Cameras", out _);
            try
            {
                Control<ColourSpacePropertyControl>(provider, ControlNames.ColourSpace).Value = "MONO16";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "1x1";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "16x16";
                var interlace = Control<DiscreteValuePropertyControl>(provider, ControlNames.InterlaceHandling);
                interlace.Value = "CaptureOddThenEven";
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 20;
                // As the control form does: pan and tilt take their ranges from the area size.
                provider.CaptureControl.Refresh();
                var pan = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Pan);
                var tilt = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Tilt);
                pan.Value = 24;
                tilt.Value = 24; // the area 24..39 holds the simulated star at (32, 32)
                provider.StartPreview();
                var star = display.Next();
                tilt.Value = 56;
                var lower = display.Next();
                tilt.Value = 24;
                pan.Value = 56;
                var right = display.Next();
                pan.Value = 24;
                interlace.Value = "InterpolateFromOdd";
                var odd = display.Next();
                interlace.Value = "InterpolateFromEven";
                var even = display.Next();
                interlace.Value = "CaptureOddThenEven";

                Assert.Equal(new[] { 16, 16 }, new[] { star.Width, star.Height });
                Assert.InRange(star.CentroidX, 7.5, 8.5);
                Assert.InRange(star.CentroidY, 7.5, 8.5);
                Assert.True(star.Mean > 2 * lower.Mean && star.Mean > 2 * right.Mean, $"star {star.Mean}, lower {lower.Mean}, right {right.Mean}");
                // One field read, the other field's rows copied from the row below (odd) or above (even).
                Assert.True(odd.CentroidY < star.CentroidY - 0.1, $"odd field {odd.CentroidY}, both {star.CentroidY}");
                Assert.True(even.CentroidY > star.CentroidY + 0.1, $"even field {even.CentroidY}, both {star.CentroidY}");
                Assert.Equal(new[] { 16, 16, 16, 3 }, CameraTestDisplay.CaptureSer(provider, 3));
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void CoolerDrivesTheSensorTemperature()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("StarlightXpress Cameras", out _);
            try
            {
                CameraTestDisplay.AssertCoolerDrivesTemperature(provider);
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void SimulatedCameraStreamsItsSensorAndFollowsExposureAndBinning()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("StarlightXpress Cameras", out var dtd);
            try
            {
                Assert.Equal("H694", dtd.DeviceName);
                var binning = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning);
                binning.Value = "1x1";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "2750x2200";
                var exposure = (IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure);
                exposure.ExposureMs = 5;
                provider.StartPreview();
                var dim = display.Next();
                Assert.Equal(2750, dim.Width);
                Assert.Equal(2200, dim.Height);
                Assert.Equal(16, dim.BitDepth);

                exposure.ExposureMs = 50;
                var bright = display.Next(skip: 6);
                Assert.True(bright.Mean > dim.Mean * 4, $"50 ms gave mean {bright.Mean}, 5 ms {dim.Mean}");

                binning.Value = "2x2";
                var binned = display.Next();
                Assert.Equal(new[] { 1375, 1100, 2 }, new[] { binned.Width, binned.Height, binned.XBinning });
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
