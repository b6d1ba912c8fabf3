/*
 * Exercises the ASCOM camera plug-in against the simulated ASCOM camera through CameraTestDisplay:
 * open, set controls, start preview, read frames, and compare sizes, depth and means. FullFrame
 * resets binning, resolution and exposure first, because settings persist between sessions.
 * Binning is changed between StopPreview and StartPreview, while gain, exposure, pan, tilt and the
 * cooler are changed during preview. The listed-gains test registers an extra camera in the ASCOM
 * Profile and unregisters it in finally, so the device list returns to its earlier state even when
 * an assertion fails.
 */
using System;
using System.Linq;
using System.Threading;
using ASCOM.Utilities;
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
        /// <summary>
        /// Looks a control up by common id; the cast throws if the control has another type.
        /// </summary>
        private static T Control<T>(ICaptureProvider provider, CommonPropertyIDs id) => (T)provider.CaptureControl.Find(id);

        /// <summary>
        /// T has no constraint, so the cast to IBasePropertyControl is what gives access to Name.
        /// </summary>
        private static T Control<T>(ICaptureProvider provider, PropertyName name) =>
            provider.CaptureControl.GetControls().OfType<T>().Single(c => ((IBasePropertyControl)c).Name == name);

        /// <summary>Full sensor at bin 1 (the camera reopens with the settings it was closed with).</summary>
        private static void FullFrame(ICaptureProvider provider, double exposureMs)
        {
            Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.Binning).Value = "1";
            Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.Resolution).Value = "1280x960";
            Control<IExposurePropertyControl>(provider, CommonPropertyIDs.Exposure).ExposureMs = exposureMs;
        }

        [Fact]
        public void SimulatorIsListedOpenedAndExposedAtTheSetBinningAndGain()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("ASCOM Cameras", out var dtd);
            try
            {
                // The device tag is the driver's ProgID string; the listed-gains test selects its
                // device by the same kind of tag.
                Assert.Equal("ASCOM.Simulator.Camera", dtd.DeviceTag);
                FullFrame(provider, 20);
                // For this camera, gain is a double control; a camera that lists its gains gets a
                // discrete one instead.
                var gain = (IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                provider.StartPreview();
                // Frames at full size arrive as one 16-bit plane.
                var full = display.Next();
                Assert.Equal(1280, full.Width);
                Assert.Equal(960, full.Height);
                Assert.Equal(1, full.Planes);
                Assert.Equal(16, full.BitDepth);

                gain.Value = 100;
                var brighter = display.Next();
                // Gain 100 against gain 0 must more than double the mean.
                Assert.True(brighter.Mean > full.Mean * 2, $"gain 100 gave mean {brighter.Mean}, gain 0 {full.Mean}");

                // Preview is stopped around the binning change and then restarted; bin 2 must
                // halve both dimensions to 640x480.
                provider.StopPreview("binning");
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Binning)).Value = "2";
                provider.StartPreview();
                var binned = display.Next();
                Assert.Equal(640, binned.Width);
                Assert.Equal(480, binned.Height);
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void ExposureResolutionPanAndTiltPickTheLightAndAreaCapturedToAFile()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("ASCOM Cameras", out _);
            try
            {
                FullFrame(provider, 20);
                Control<IDoublePropertyControl>(provider, CommonPropertyIDs.Gain).Value = 50;
                // A 640x480 region leaves room for pan and tilt to move it, up to their Maximum
                // values.
                Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.Resolution).Value = "640x480";
                provider.StartPreview();
                var shortExposure = display.Next();
                Assert.Equal(640, shortExposure.Width);
                Assert.Equal(480, shortExposure.Height);

                // 200 ms against 20 ms must at least double the mean; the full tenfold is not
                // required.
                Control<IExposurePropertyControl>(provider, CommonPropertyIDs.Exposure).ExposureMs = 200;
                var topLeft = display.Next();
                Assert.True(topLeft.Mean > shortExposure.Mean * 2, $"200 ms gave mean {topLeft.Mean}, 20 ms {shortExposure.Mean}");

                // the simulated sky brightens to the right and downwards
                var pan = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Pan);
                // Maximum takes the region to the far edge; each move toward the bright corner
                // must raise the mean by the asserted factor.
                pan.Value = pan.Maximum;
                var right = display.Next();
                var tilt = Control<IIntPropertyControl>(provider, CommonPropertyIDs.Tilt);
                tilt.Value = tilt.Maximum;
                var bottomRight = display.Next();
                Assert.True(right.Mean > topLeft.Mean * 1.2 && bottomRight.Mean > right.Mean * 1.15,
                    $"means: top left {topLeft.Mean}, panned {right.Mean}, panned and tilted {bottomRight.Mean}");

                // The captured file is compared as width, height, bit depth and frame count: three
                // frames of the 640x480 16-bit region.
                Assert.Equal(new[] { 640, 480, 16, 3 }, CameraTestDisplay.CaptureSer(provider, 3));
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void CoolerBringsTheSensorToTheTargetTemperatureAndOffLetsItWarm()
        {
            var display = new CameraTestDisplay();
            var provider = display.Open("ASCOM Cameras", out _);
            try
            {
                FullFrame(provider, 20);
                var cooler = Control<IDiscreteValuePropertyControl>(provider, ControlNames.Cooler);
                cooler.Value = "Off";
                // The target is set while the cooler is still off, so cooling toward 5 C starts
                // only when it is turned on.
                Control<IDoublePropertyControl>(provider, ControlNames.TargetTemperature).Value = 5;
                provider.StartPreview();
                display.Next();
                // The lambda re-reads the status on every call, so SpinUntil sees live temperature
                // and power.
                Func<ThermalStatus> thermal = () => provider.GetStatus(true).ThermalStats;
                cooler.Value = "On";
                // SpinUntil polls for up to 20 s. Within half a degree of the 5 C target counts as
                // reached, and the cooler must then report more than 30% power.
                Assert.True(SpinWait.SpinUntil(() => thermal().Temperature < 5.5, 20000), $"cooled to {thermal().Temperature} C");
                Assert.True(thermal().CoolerPower > 30, $"cooler power {thermal().CoolerPower}%");
                cooler.Value = "Off";
                // Once the cooler is switched off, the sensor must warm above 15 C within 20 s.
                Assert.True(SpinWait.SpinUntil(() => thermal().Temperature > 15, 20000), $"warmed to {thermal().Temperature} C");
            }
            finally { CameraTestDisplay.Close(provider); }
        }

        [Fact]
        public void ACameraThatListsItsGainsIsGivenThemToChooseFrom()
        {
            // Registering under the Camera device type adds the listed-gains driver to the devices
            // that the Profile lists.
            using (var profile = new Profile { DeviceType = "Camera" })
                profile.Register(ASCOM.DriverAccess.Camera.ListedGainsProgId, "Listed gains camera");
            var display = new CameraTestDisplay();
            ICaptureProvider provider = null;
            try
            {
                // The provider is built by hand rather than through display.Open, so that the
                // registered device can be chosen by its tag.
                var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                    .Single(e => e.ProviderDescription == "ASCOM Cameras");
                provider = enumerator.CreateCaptureProvider();
                provider.Initialize(display);
                provider.OpenDevice(enumerator.GetDevices().Single(d => (string)d.DeviceTag == ASCOM.DriverAccess.Camera.ListedGainsProgId));
                FullFrame(provider, 20);
                var gain = Control<IDiscreteValuePropertyControl>(provider, CommonPropertyIDs.Gain);
                // This camera's gain control is discrete and offers the driver's gain names in
                // their listed order.
                Assert.Equal(new[] { "Low", "Medium", "High" }, gain.AvailableValues);
                gain.Value = "Low";
                provider.StartPreview();
                var low = display.Next();
                gain.Value = "High";
                var high = display.Next();
                Assert.True(high.Mean > low.Mean * 2, $"High gave mean {high.Mean}, Low {low.Mean}");
            }
            finally
            {
                // provider stays null if enumeration or creation threw, and closing is then
                // skipped; the Profile entry is removed either way.
                if (provider != null)
                    CameraTestDisplay.Close(provider);
                using (var profile = new Profile { DeviceType = "Camera" })
                    profile.Unregister(ASCOM.DriverAccess.Camera.ListedGainsProgId);
            }
        }
    }
}
