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
    /// ROI control reads, with the exposure control reaching the camera.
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
                exposure.ExposureMs = 0.25;
                provider.StartPreview();
                var dim = display.Next();
                Assert.Equal(1280, dim.Width);
                Assert.Equal(1024, dim.Height);

                exposure.ExposureMs = 1;
                var bright = display.Next();
                Assert.True(bright.Mean > dim.Mean * 2, $"1 ms gave mean {bright.Mean}, 0.25 ms {dim.Mean}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
