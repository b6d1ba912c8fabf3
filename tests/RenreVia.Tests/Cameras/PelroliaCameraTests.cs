using System.Linq;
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
    /// changing the frames.
    /// </summary>
    public class PelroliaCameraTests
    {
        [Fact]
        public void SimulatedCameraStreamsTheSetSizeAndFollowsGainAndBinning()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Pelrolia Cameras", out var dtd);
            try
            {
                Assert.Equal("PELROLIA290M", dtd.DeviceName);
                // As the control form does when it shows the controls: reads ranges from the camera.
                provider.CaptureControl.Refresh();
                // The last session's settings come back from the saved profile: start from full frame.
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "1x1";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "1920x1080";
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 100;
                var gain = (IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 100;
                provider.StartPreview();
                var dim = display.Next(skip: 6);
                Assert.Equal(1920, dim.Width);
                Assert.Equal(1080, dim.Height);
                Assert.Equal(8, dim.BitDepth);

                gain.Value = 400;
                var bright = display.Next(skip: 6);
                Assert.True(bright.Mean > dim.Mean * 3, $"gain 400 gave mean {bright.Mean}, gain 100 {dim.Mean}");

                provider.StopPreview("binning");
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "2x2";
                provider.StartPreview();
                var binned = display.Next();
                Assert.Equal(960, binned.Width);
                Assert.Equal(540, binned.Height);
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
