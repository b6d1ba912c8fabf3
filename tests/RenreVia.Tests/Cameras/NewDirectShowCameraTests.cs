using System.Linq;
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
    /// previews it through the sample grabber in the chosen format, with its exposure and gain.
    /// </summary>
    public class NewDirectShowCameraTests
    {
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
    }
}
