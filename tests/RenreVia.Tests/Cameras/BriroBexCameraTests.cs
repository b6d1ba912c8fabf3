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
    /// in the bit depth and binning its controls pick, with its analogue gain applied.
    /// </summary>
    public class BriroBexCameraTests
    {
        [Fact]
        public void SimulatedCameraStreamsTheSetFormatAndFollowsGainAndBinning()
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
                Assert.Equal(640, binned.Width);
                Assert.Equal(480, binned.Height);
                Assert.Equal(16, binned.BitDepth);
                Assert.True(binned.Mean > bright.Mean * 100, $"16-bit mean {binned.Mean}, 8-bit {bright.Mean}");
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
