/*
 * Runs the camera plug-in end to end through CameraTestDisplay. Each test opens the camera by its
 * enumerator name, sets exposure, resolution and pixel format before StartPreview, and closes the
 * provider in finally whatever happens. The brightness checks take a baseline frame at known
 * settings and compare later frame means against it. Reads made after a change pass a count to
 * Next, because frames made before the change may still be queued.
 */
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The Basler plug-in over the PylonC.NET stand-in's simulated camera: found by its
    /// DeviceEnumeratorClass attribute, listed, opened, previewed at the resolution and pixel format
    /// its controls set (12-bit packed frames unpacked to 16 bits), with digital shift, gain, white
    /// balance "once" and the hybrid exposure's LX mode past the camera's maximum exposure applied;
    /// black level, gamma, gain auto and the frame rate limit; capture to a SER file.
    /// </summary>
    public class BaslerCameraTests
    {
        [Fact]
        public void SimulatedCameraStreamsTheSetFormatAndFollowsItsControls()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Basler Cameras", out var dtd);
            try
            {
                Assert.Equal("Basler acA1300-30gc (Simulated)", dtd.DeviceName);
                // Controls that have no CommonPropertyIDs entry are looked up from this list by
                // Name.
                var controls = provider.CaptureControl.GetControls().ToList();
                var exposure = (IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure);
                exposure.ExposureMs = 2;
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
                var format = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.ColourSpace);
                format.Value = "BayerRG8";
                // The digital shift is the control named DigitalGain; shift 0 and minimum gain
                // give the baseline frame.
                var shift = (IIntPropertyControl)controls.Single(c => c.Name == ControlNames.DigitalGain);
                shift.Value = 0;
                var gain = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = gain.Minimum;
                provider.StartPreview();
                var plain = display.Next();
                Assert.Equal(640, plain.Width);
                Assert.Equal(480, plain.Height);
                Assert.Equal(8, plain.BitDepth);

                shift.Value = 1;
                var shifted = display.Next(5);
                // The test expects roughly double the brightness from shift 1; the 1.8 threshold
                // leaves a margin.
                Assert.True(shifted.Mean > plain.Mean * 1.8, $"digital shift 1 gave mean {shifted.Mean}, 0 gave {plain.Mean}");
                shift.Value = 0;

                gain.Value = gain.Minimum + 200;
                var gained = display.Next(5);
                Assert.True(gained.Mean > plain.Mean * 1.5, $"gain +200 gave mean {gained.Mean}, before {plain.Mean}");

                var red = (IIntPropertyControl)controls.Single(c => c.Name == ControlNames.WBRed);
                var green = (IIntPropertyControl)controls.Single(c => c.Name == ControlNames.WBGreen);
                var blue = (IIntPropertyControl)controls.Single(c => c.Name == ControlNames.WBBlue);
                // All three start equal at 64, so the "once" command's result shows which channels
                // it moved.
                red.Value = green.Value = blue.Value = 64;
                ((ICommandControl)controls.Single(c => c.Name == ControlNames.AutoWhiteBalance)).Execute(System.IntPtr.Zero);
                // Expects red lowered, green kept at 64 and blue raised.
                Assert.True(red.Value < 64 && green.Value == 64 && blue.Value > 64, $"white balance once left R {red.Value}, G {green.Value}, B {blue.Value}");

                provider.StopPreview("12-bit packed");
                // Without frames the camera never finishes "once", and the command gives up.
                ((ICommandControl)controls.Single(c => c.Name == ControlNames.AutoWhiteBalance)).Execute(System.IntPtr.Zero);
                format.Value = "BayerRG12Packed";
                provider.StartPreview();
                var packed = display.Next(5);
                Assert.Equal(640, packed.Width);
                Assert.Equal(16, packed.BitDepth);
                // The 12-bit samples are unpacked into 16-bit storage, so a mean above 255 shows
                // values beyond the 8-bit range.
                Assert.True(packed.Mean > 255, $"unpacked 12-bit frame has mean {packed.Mean}");

                // 1.5 s is past the camera's 1 s maximum: the hybrid control switches to LX mode,
                // where a software thread holds the Line1 trigger for the whole exposure
                var max = ((IDoublePropertyControl)exposure).Maximum;
                // 300e6 in the control's units is the 300 s named in the message, so Maximum is in
                // microseconds while ExposureMs takes milliseconds.
                Assert.True(max >= 300e6, "LX mode extends the exposure range to 300 s");
                exposure.ExposureMs = 1500;
                var start = System.DateTime.UtcNow;
                var lx = display.Next(3);
                // At 1500 ms an exposure, three frames must take at least 1.4 s in all.
                Assert.True((System.DateTime.UtcNow - start).TotalSeconds >= 1.4, "an LX frame takes its full exposure");
                // 1500 ms is 750 times the 2 ms exposure, so a mean four times higher is a loose
                // lower bound.
                Assert.True(lx.Mean > packed.Mean * 4, $"LX frame mean {lx.Mean}, 2 ms frame {packed.Mean}");
                exposure.ExposureMs = 2;
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void BlackLevelGammaGainAutoAndFrameRateReachTheSimulatedCamera()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Basler Cameras", out _);
            try
            {
                var controls = provider.CaptureControl.GetControls().ToList();
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 2;
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.ColourSpace)).Value = "BayerRG8";
                ((IIntPropertyControl)controls.Single(c => c.Name == ControlNames.DigitalGain)).Value = 0;
                var gain = (IIntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                var black = (IIntPropertyControl)controls.Single(c => c.Name == ControlNames.BlackLevel);
                var gamma = (IDoublePropertyControl)controls.Single(c => c.Name == ControlNames.Gamma);
                var fps = (IDoublePropertyControl)controls.Single(c => c.Name == ControlNames.Fps);
                gain.Automatic = false;
                gain.Value = gain.Minimum;
                black.Value = 0;
                // Automatic on means off for these two, as the comment says, so the baseline has
                // no gamma curve and no frame rate limit.
                gamma.Automatic = fps.Automatic = true; // gamma and frame rate limit off
                provider.StartPreview();
                var plain = display.Next();

                black.Value = 240;
                var raised = display.Next(5);
                // Raising the black level adds an offset, so the check is on a difference of more
                // than 12 rather than a ratio.
                Assert.True(raised.Mean > plain.Mean + 12, $"black level 240 gave mean {raised.Mean}, 0 gave {plain.Mean}");
                black.Value = 0;

                gamma.Automatic = false;
                gamma.Value = 0.5;
                var lifted = display.Next(5);
                Assert.True(lifted.Mean > plain.Mean * 2, $"gamma 0.5 gave mean {lifted.Mean}, off gave {plain.Mean}");
                gamma.Automatic = true;

                gain.Automatic = true;
                var auto = display.Next(5);
                Assert.True(auto.Mean > plain.Mean * 3, $"gain auto gave mean {auto.Mean}, minimum gain {plain.Mean}");
                gain.Automatic = false;
                // Gain goes back to fixed minimum so the frame rate step starts from the baseline
                // settings.
                gain.Value = gain.Minimum;

                fps.Automatic = false;
                fps.Value = 5;
                display.Next(6, 10000); // frames made before the limit may still be queued
                var start = System.DateTime.UtcNow;
                display.Next(3, 10000);
                // At 5 frames a second three frames take about 0.6 s; 0.35 s allows for a first
                // frame that arrives early.
                Assert.True((System.DateTime.UtcNow - start).TotalSeconds > 0.35, "5 frames/s takes 0.2 s a frame");
                fps.Automatic = true;
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void CapturesThePreviewToASerFile()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("Basler Cameras", out _);
            try
            {
                ((IExposurePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).ExposureMs = 2;
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "640x480";
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.ColourSpace)).Value = "BayerRG8";
                provider.StartPreview();
                display.Next();
                // CaptureSer gives width, height, bit depth and frame count of the written file:
                // 640x480, 8 bits, the 3 frames asked for.
                Assert.Equal(new[] { 640, 480, 8, 3 }, CameraTestDisplay.CaptureSer(provider, 3));
            }
            finally { CameraTestDisplay.Close(provider); }
        }
    }
}
