using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Starlight Xpress plug-in over the SxUsb.dll stand-in's simulated H694: found by its
    /// DeviceEnumeratorClass attribute, listed by model, opened and previewed at the sensor size
    /// in 16-bit mono, with the exposure timed by the camera's timer changing the frames.
    /// </summary>
    public class StarlightXpressCameraTests
    {
        [Fact]
        public void SimulatedCameraStreamsItsSensorAndFollowsExposure()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("StarlightXpress Cameras", out var dtd);
            try
            {
                Assert.Equal("H694", dtd.DeviceName);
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
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
