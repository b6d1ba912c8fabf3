/*
 * Drives the Ximea plug-in end to end through CameraTestDisplay. Each test opens the simulated
 * camera by its plug-in name, sets exposure, resolution and gain through controls found by
 * CommonPropertyIDs, starts the preview, and then reads frames with display.Next to compare their
 * size and mean brightness. Settings are made before StartPreview so that the first frame already
 * has them. Later changes are checked on the frames that follow. Every test closes the provider in
 * a finally block, so a failed assertion does not leave the camera open for the next test.
 */
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Ximea plug-in over the xiApi.NET stand-in's simulated camera: found by its
    /// DeviceEnumeratorClass attribute, listed by name, opened and previewed at the resolution its
    /// ROI control sets, with the exposure and gain controls reaching the camera; capture to a SER file.
    /// </summary>
    public class XimeaCameraTests
    {
        [Fact]
        public void SimulatedCameraStreamsItsRegionAndFollowsExposure()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Ximea Cameras", out var dtd);
            try
            {
                Assert.Equal("xiSim MQ013MG", dtd.DeviceName);
                var exposure = (IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure);
                // A quarter of a millisecond keeps the first frame dim, so the later 1 ms exposure
                // is four times as long.
                exposure.ExposureMs = 0.25;
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "1280x1024";
                ((IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain)).Value = 0;
                provider.StartPreview();
                var dim = display.Next();
                Assert.Equal(1280, dim.Width);
                Assert.Equal(1024, dim.Height);

                exposure.ExposureMs = 1;
                var bright = display.Next();
                // Four times the exposure is checked only for more than twice the mean, so the
                // test does not require brightness to scale exactly with exposure time.
                Assert.True(bright.Mean > dim.Mean * 2, $"1 ms gave mean {bright.Mean}, 0.25 ms {dim.Mean}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void RegionOfInterestAndFloatGainReachTheSimulatedCamera()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Ximea Cameras", out _);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 0.25;
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
                var gain = (IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                provider.StartPreview();
                var plain = display.Next();
                Assert.Equal(640, plain.Width);
                Assert.Equal(480, plain.Height);

                gain.Value = 6; // dB, a float parameter: twice the signal
                var gained = display.Next();
                // The bound of 1.7 rather than 2 leaves room for the mean not to double exactly.
                Assert.True(gained.Mean > plain.Mean * 1.7, $"6 dB gave mean {gained.Mean}, 0 dB {plain.Mean}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void CapturesThePreviewToASerFile()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Ximea Cameras", out _);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 0.25;
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
                provider.StartPreview();
                // One frame is taken and dropped first, so capture starts only once the preview is
                // delivering frames. The expected array matches the 640x480 size, an 8-bit depth
                // and the three frames requested.
                display.Next();
                Assert.Equal(new[] { 640, 480, 8, 3 }, CameraTestDisplay.CaptureSer(provider, 3));
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
