using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The ASCOM camera plug-in (RenreVia.Cameras.ASCOM) over the ASCOM stand-in's simulated camera,
    /// joined as the program joins it: found by its DeviceEnumeratorClass attribute, listed from the
    /// ASCOM Profile, opened, previewed, its controls changed.
    /// </summary>
    public class AscomCameraTests
    {
        [Fact]
        public void SimulatorIsListedOpenedAndExposedAtTheSetBinningAndGain()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("ASCOM Cameras", out var dtd);
            try
            {
                Assert.Equal("ASCOM.Simulator.Camera", dtd.DeviceTag);
                // The program reopens a camera with the settings it was closed with: start from bin 1.
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "1";
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 20;
                var gain = (IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                provider.StartPreview();
                var full = display.Next();
                Assert.Equal(1280, full.Width);
                Assert.Equal(960, full.Height);
                Assert.Equal(1, full.Planes);
                Assert.Equal(16, full.BitDepth);

                gain.Value = 100;
                var brighter = display.Next();
                Assert.True(brighter.Mean > full.Mean * 2, $"gain 100 gave mean {brighter.Mean}, gain 0 {full.Mean}");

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
