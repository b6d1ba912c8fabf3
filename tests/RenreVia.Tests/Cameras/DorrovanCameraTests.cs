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
        [Fact]
        public void SimulatedCameraStreamsTheSetFormatAndFollowsGainAndBinning()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Dorrovan/Imaging Source Cameras", out var dtd);
            try
            {
                Assert.Equal("TIS Simulated Camera", dtd.DeviceName);
                // The program reopens a camera with the settings it was closed with: start from bin 1.
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "1";
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 2;
                var gain = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                provider.StartPreview();
                var dim = display.Next();
                Assert.Equal(1280, dim.Width);
                Assert.Equal(960, dim.Height);
                Assert.Equal(1, dim.Planes);

                gain.Value = 100;
                var bright = display.Next();
                Assert.True(bright.Mean > dim.Mean * 2, $"gain 100 gave mean {bright.Mean}, gain 0 {dim.Mean}");

                provider.StopPreview("binning");
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "2";
                provider.StartPreview();
                var binned = display.Next();
                Assert.Equal(640, binned.Width);
                Assert.Equal(480, binned.Height);
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
