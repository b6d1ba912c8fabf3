/*
 * Opens the simulated QHY camera through the plug-in, as the program does, and checks each control
 * by what the frames do. Open resets the controls that persist between runs, and the tests that
 * follow start preview. Each test then compares frames from CameraTestDisplay.Next, by size, bit
 * depth, mean or centroid, before and after a control change. Named, Int and Exposure look
 * controls up, MsPerFrame times delivery, and WaitForTemperature polls the thermal status. Every
 * test closes the provider in finally, and the colour tests clear QHYCCD_SIM_COLOR there after
 * closing. The "QHYCameras" collection makes xUnit run these tests one after another rather than
 * in parallel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.QHY;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The QHY plug-in (RenreVia.Cameras.QHY) joined as the program joins it: InterfaceFactory finds
    /// QHYDeviceEnumerator by the assembly attribute, and its ICaptureProvider opens the camera that
    /// the qhyccd stand-in simulates (QHY178M, 1280x960 mono, 5-slot filter wheel; QHY178C colour when
    /// QHYCCD_SIM_COLOR is set).
    /// </summary>
    [Collection("QHYCameras")]
    public class QHYCameraTests
    {
        /// <summary>
        /// Looks the enumerator up through the same attribute scan the program uses, so a failure
        /// here means the plug-in was not found, not that the camera is missing.
        /// </summary>
        private static IDeviceEnumerator FindEnumerator()
        {
            // Single throws when no enumerator, or more than one, describes itself as "QHY
            // Cameras".
            return new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "QHY Cameras");
        }

        /// <summary>
        /// Opens the camera as the program does, with the device the enumerator lists through the
        /// out-of-process finder (Renrevia.CameraFinder.exe running QHYCameraFinder), and sets the
        /// controls that shape the frames back to one starting point (they persist between runs):
        /// first colour space, full sensor, 20 ms, gain and offset 0, fastest readout, standard
        /// read mode, amp glow reduction on, first filter, no GPS, no calibration light.
        /// </summary>
        private static ICaptureProvider Open(CameraTestDisplay display)
        {
            var provider = display.Open("QHY Cameras", out _);
            // All the lookups below assume a connected camera, so a missing device fails here with
            // a clear assertion.
            Assert.True(provider.HasDevice());
            var colourSpace = provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single();
            // Takes whatever the camera offers first rather than naming a format; on the colour
            // model that is RAW8, as the white balance test checks.
            colourSpace.Value = colourSpace.AvailableValues.First();
            // Binning goes back to 1x1 before the resolution, so that 1280x960 is the whole
            // unbinned sensor.
            Named<BinPropertyControl>(provider, ControlNames.Binning).Value = "1x1";
            provider.CaptureControl.GetControls().OfType<CustomResolutionControlBase>().Single().Value = "1280x960";
            Exposure(provider).ExposureMs = 20;
            // Both controls are found by common ID and cast to IntPropertyControl; the cast throws
            // if the camera gives either one another type.
            foreach (var id in new[] { CommonPropertyIDs.Gain, CommonPropertyIDs.BlackLevel })
                ((IntPropertyControl)provider.CaptureControl.Find(id)).Value = 0;
            // The frame-rate test measures its changes against these two values.
            Named<IntPropertyControl>(provider, ControlNames.USBTraffic).Value = 0;
            Named<IntPropertyControl>(provider, ControlNames.Speed).Value = 0;
            Named<DiscreteValuePropertyControl>(provider, ControlNames.ReadMode).Value = "STANDARD MODE";
            // Automatic is cleared before the value is set, so the value "On" is the one the
            // camera is given.
            var ampGlow = Named<DiscreteValuePropertyControl>(provider, ControlNames.Ampv);
            ampGlow.Automatic = false;
            ampGlow.Value = "On";
            var wheel = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.FilterWheel);
            // The first slot is the reference level that the filter wheel test compares its third
            // slot with.
            wheel.Value = wheel.AvailableValues.First();
            // These three have no ControlNames entry and are matched by display name; Named throws
            // if any of them is missing, so Open fails on a camera without them.
            foreach (var name in new[] { "Force Still Mode", "GPS", "GPS Calibration LED" })
                Named<DiscreteValuePropertyControl>(provider, new PropertyName(name)).Value = "Off";
            return provider;
        }

        /// <summary>
        /// Compares display names only, so a freshly built PropertyName matches the control's own;
        /// First takes the first match and throws InvalidOperationException when none match.
        /// </summary>
        private static T Named<T>(ICaptureProvider provider, PropertyName name) where T : IBasePropertyControl =>
            provider.CaptureControl.GetControls().OfType<T>().First(c => c.Name.DisplayName == name.DisplayName);

        private static IntPropertyControl Int(ICaptureProvider provider, CommonPropertyIDs id) =>
            (IntPropertyControl)provider.CaptureControl.Find(id);

        /// <summary>Time the camera takes to deliver frames, per frame.</summary>
        private static double MsPerFrame(CameraTestDisplay display)
        {
            // Frames begun under earlier settings are passed over before the watch starts.
            display.Next(2);
            var watch = Stopwatch.StartNew();
            // Times the call that waits out five frames and divides by five: for example, 600 ms
            // elapsed gives 120 ms a frame.
            display.Next(5);
            return watch.ElapsedMilliseconds / 5.0;
        }

        /// <summary>
        /// The same native library the plug-in calls, given the plug-in's camera handle; the
        /// still-mode test reads the result against its 300 ms exposure.
        /// </summary>
        [DllImport("libqhyccd.so")]
        private static extern uint GetQHYCCDExposureRemaining(IntPtr handle);

        private static void Close(ICaptureProvider provider) => CameraTestDisplay.Close(provider);

        /// <summary>
        /// First is used because the plug-in may list more than one exposure control; every test
        /// here uses the first one.
        /// </summary>
        private static IExposurePropertyControl Exposure(ICaptureProvider provider) =>
            provider.CaptureControl.GetControls().OfType<IExposurePropertyControl>().First();

        [Fact]
        public void EnumeratorListsTheCameraThroughTheOutOfProcessFinder()
        {
            // Single requires exactly one listed device, so a second simulated camera would fail
            // this test.
            var device = FindEnumerator().GetDevices().Single();

            Assert.Equal("QHY178M", device.DeviceName);
            // The tag carries the serial that the simulated camera reports, beside its model name.
            Assert.Equal("QHY178M-sim0001", device.DeviceTag);
        }

        [Fact]
        public void PreviewDeliversFramesOfTheChosenBitDepth()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 20;
                provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = "MONO8";
                provider.StartPreview();
                // Skipping frames lets the readout settle at the new exposure before the frame is
                // measured.
                var mono8 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 8), Tuple.Create(mono8.Width, mono8.Height, mono8.BitDepth));

                // The colour space changes while preview runs; the next frames must already be 16
                // bits without a restart.
                provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = "MONO16";
                var mono16 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 16), Tuple.Create(mono16.Width, mono16.Height, mono16.BitDepth));
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ExposureAndGainControlTheCamera()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                var gain = (IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                Exposure(provider).ExposureMs = 40;
                provider.StartPreview();
                // Each mean is taken six frames after its change, so no frame from the old
                // exposure or gain is counted.
                var longer = display.Next(6).Mean;
                Exposure(provider).ExposureMs = 20;
                var shorter = display.Next(6).Mean;
                gain.Value = 20;
                var gained = display.Next(6).Mean;

                // Halving the exposure from 40 to 20 ms should about halve the mean: 0.5 lies
                // inside the 0.4 to 0.65 window.
                Assert.InRange(shorter / longer, 0.4, 0.65);
                // Gain is checked against the 20 ms mean, so the exposure stays fixed while the
                // gain changes.
                Assert.True(gained > shorter * 1.5, $"gain 20 gave {gained}, gain 0 gave {shorter}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void OffsetReadModeAndFilterWheelChangeTheFrameLevel()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 50;
                provider.StartPreview();
                var plain = display.Next(3).Mean;
                // Black level is set back to 0 before the read mode changes, so each mean differs
                // from plain in one setting only.
                Int(provider, CommonPropertyIDs.BlackLevel).Value = 50;
                var offset = display.Next(3).Mean;
                Int(provider, CommonPropertyIDs.BlackLevel).Value = 0;
                Named<DiscreteValuePropertyControl>(provider, ControlNames.ReadMode).Value = "HIGH GAIN MODE";
                var highGain = display.Next(3).Mean;
                Named<DiscreteValuePropertyControl>(provider, ControlNames.ReadMode).Value = "STANDARD MODE";
                var wheel = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.FilterWheel);
                // The simulated wheel has five slots, and ElementAt(2) below is the third of them,
                // counting from zero.
                Assert.Equal(5, wheel.AvailableValues.Count());
                wheel.Value = wheel.AvailableValues.ElementAt(2);
                var thirdFilter = display.Next(3).Mean;

                Assert.InRange(offset - plain, 10, 15); // 50 steps of 4 ADU, in 8 bits
                // High gain mode should roughly double the mean, within 1.8 to 2.2.
                Assert.InRange(highGain / plain, 1.8, 2.2);
                // The third filter passes 60 to 80 percent of the first filter's light.
                Assert.InRange(thirdFilter / plain, 0.6, 0.8);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void RoiPanAndTiltChooseThePartOfTheSensorRead()
        {
            // The camera is restarted for a new pan or tilt at most once a second.
            var display = new CameraTestDisplay { SettleMs = 2200 };
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 50;
                provider.StartPreview();
                // The region shrinks while preview runs, so pan and tilt now have room to move
                // within the 1280x960 sensor.
                provider.CaptureControl.GetControls().OfType<CustomResolutionControlBase>().Single().Value = "640x480";
                // Pan and tilt count from the top left here: 0, 0 reads columns 0 to 639 and rows
                // 0 to 479.
                Int(provider, CommonPropertyIDs.Pan).Value = 0;
                Int(provider, CommonPropertyIDs.Tilt).Value = 0;
                var topLeft = display.Next(3);
                // 640 is the largest pan for a 640-wide region on 1280 columns (1280 − 640), so
                // this reads the right half.
                Int(provider, CommonPropertyIDs.Pan).Value = 640;
                var topRight = display.Next(3).Mean;
                // Likewise 960 − 480 = 480, so the region now sits in the bottom right quarter.
                Int(provider, CommonPropertyIDs.Tilt).Value = 480;
                var bottomRight = display.Next(3).Mean;

                Assert.Equal(Tuple.Create(640, 480), Tuple.Create(topLeft.Width, topLeft.Height));
                // The scene brightens to the right and downwards.
                Assert.True(topRight > topLeft.Mean + 10, $"right half {topRight}, left half {topLeft.Mean}");
                Assert.True(bottomRight > topRight + 4, $"bottom {bottomRight}, top {topRight}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void WhiteBalanceScalesItsPixelsOfTheColourMosaic()
        {
            // Set before the camera is opened, so the simulation comes up as the colour model.
            Environment.SetEnvironmentVariable("QHYCCD_SIM_COLOR", "1");
            var display = new CameraTestDisplay();
            // Stays null if Open throws, so finally closes only a provider that was opened.
            ICaptureProvider provider = null;
            try
            {
                provider = Open(display);
                Assert.Equal("QHY178C", provider.DeviceName);
                Exposure(provider).ExposureMs = 50;
                // Equal factors of 64 give the neutral frame that both changes are measured
                // against.
                foreach (var id in new[] { CommonPropertyIDs.WhiteBalanceRed, CommonPropertyIDs.WhiteBalanceGreen, CommonPropertyIDs.WhiteBalanceBlue })
                    Int(provider, id).Value = 64;
                provider.StartPreview();
                var neutral = display.Next(3);
                // Red is a quarter of the mosaic, so doubling it from 64 to 128 raises the mean by
                // about a quarter: 1.25, inside 1.15 to 1.35.
                Int(provider, CommonPropertyIDs.WhiteBalanceRed).Value = 128;
                var redder = display.Next(3).Mean;
                // Blue at 0 drops its quarter, so the fall from redder to noBlue is about 0.25 of
                // the neutral mean.
                Int(provider, CommonPropertyIDs.WhiteBalanceBlue).Value = 0;
                var noBlue = display.Next(3).Mean;

                Assert.Equal("RAW8", provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value);
                // Red and blue are a quarter of the mosaic each.
                Assert.InRange(redder / neutral.Mean, 1.15, 1.35);
                Assert.InRange((redder - noBlue) / neutral.Mean, 0.15, 0.35);
            }
            finally
            {
                // The camera is closed before the variable is cleared, so later tests open the
                // mono model.
                if (provider != null) Close(provider);
                Environment.SetEnvironmentVariable("QHYCCD_SIM_COLOR", null);
            }
        }

        [Fact]
        public void Raw16FallsBackToUnbinnedFrames()
        {
            Environment.SetEnvironmentVariable("QHYCCD_SIM_COLOR", "1");
            var display = new CameraTestDisplay();
            ICaptureProvider provider = null;
            try
            {
                provider = Open(display);
                var bin = Named<BinPropertyControl>(provider, ControlNames.Binning);
                // 2x2 is chosen first so that the switch to RAW16 has a binned setting to undo.
                bin.Value = "2x2";
                provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = "RAW16";
                // Refresh makes the binning control re-read what the camera allows in RAW16.
                provider.CaptureControl.Refresh();
                provider.StartPreview();

                // In RAW16 only 1x1 is offered, and the earlier 2x2 choice is replaced by it.
                Assert.Equal(new[] { "1x1" }, bin.AvailableValues);
                Assert.Equal("1x1", bin.Value);
                Assert.Equal(1280, display.Next(2).Width);
            }
            finally
            {
                if (provider != null) Close(provider);
                Environment.SetEnvironmentVariable("QHYCCD_SIM_COLOR", null);
            }
        }

        [Fact]
        public void CoolerDrivesTheSensorTemperature()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                var power = Named<IntPropertyControl>(provider, ControlNames.CoolerPower);
                // With power on automatic the camera regulates toward the target on its own.
                power.Automatic = true;
                Named<IntPropertyControl>(provider, ControlNames.TargetTemperature).Value = -10;
                // Waits for a half degree short of the target, so small swings around -10 still
                // count as reached.
                var cooled = WaitForTemperature(provider, t => t <= -9.5);
                power.Automatic = false;
                // Manual 255 is full power, which the status reports as 100 in the assertion
                // below.
                power.Value = 255;
                var fullPower = WaitForTemperature(provider, t => t <= -30);

                Assert.InRange(cooled.CoolerPower.Value, 30, 60); // 30 degrees below ambient
                Assert.Equal(-10, cooled.TargetTemperature);
                Assert.Equal(100, fullPower.CoolerPower);
            }
            finally { Close(provider); }
        }

        private static ThermalStatus WaitForTemperature(ICaptureProvider provider, Func<double, bool> reached)
        {
            // Thirty seconds from now; each poll asserts against this, so a sensor that never
            // cools fails with its last temperature.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            ThermalStatus status;
            // Status is assigned inside the condition, so the status returned is the one that met
            // the predicate.
            while (!reached((status = provider.GetStatus(true).ThermalStats).Temperature))
            {
                Assert.True(DateTime.UtcNow < deadline, $"sensor stayed at {status.Temperature} C");
                Thread.Sleep(200);
            }
            return status;
        }

        [Fact]
        public void UsbTrafficAndSpeedSetTheFrameRate()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                // A 1 ms exposure on a 320x240 region leaves transfer and readout to set the frame
                // time.
                Exposure(provider).ExposureMs = 1;
                provider.CaptureControl.GetControls().OfType<CustomResolutionControlBase>().Single().Value = "320x240";
                provider.StartPreview();
                var fast = MsPerFrame(display);
                Named<IntPropertyControl>(provider, ControlNames.USBTraffic).Value = 100;
                // USB traffic 100 should make each frame take over 2.5 times as long as traffic 0.
                var heavyTraffic = MsPerFrame(display);
                Named<IntPropertyControl>(provider, ControlNames.Speed).Value = 2;
                // Speed 2 is measured with traffic still at 100 and must at least halve that frame
                // time.
                var highSpeed = MsPerFrame(display);

                Assert.True(heavyTraffic > fast * 2.5, $"traffic 100: {heavyTraffic} ms a frame, traffic 0: {fast} ms");
                Assert.True(highSpeed < heavyTraffic / 2, $"speed 2: {highSpeed} ms a frame, speed 0: {heavyTraffic} ms");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void GuidePulsesMoveTheScene()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 50;
                var st4 = provider.CaptureControl.GetControls().OfType<IST4GuideControl>().Single();
                provider.StartPreview();
                var start = display.Next(3);
                // A one second westward pulse shifts the scene's centroid right by more than 5
                // pixels.
                st4.GuideOn(GuideDirection.West, 1000);
                var west = display.Next(3);
                // An equal eastward pulse brings it back to within one pixel of the start.
                st4.GuideOn(GuideDirection.East, 1000);
                var back = display.Next(3);
                // A two second northward pulse moves the centroid up by more than 2 pixels;
                // GuideOff then stops guiding.
                st4.GuideOn(GuideDirection.North, 2000);
                var north = display.Next(3);
                st4.GuideOff();

                Assert.True(west.CentroidX > start.CentroidX + 5, $"west {west.CentroidX}, start {start.CentroidX}");
                Assert.InRange(back.CentroidX - start.CentroidX, -1, 1);
                Assert.True(north.CentroidY < back.CentroidY - 2, $"north {north.CentroidY}, before {back.CentroidY}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void AmpGlowReductionRemovesTheGlowAtTheEdge()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 50;
                provider.StartPreview();
                var reduced = display.Next(3);
                // Open left reduction on; turning it off shows the glow, which raises the mean and
                // pulls the centroid right, toward the glowing edge.
                Named<DiscreteValuePropertyControl>(provider, ControlNames.Ampv).Value = "Off";
                var glowing = display.Next(3);

                Assert.True(glowing.Mean > reduced.Mean + 1, $"glow {glowing.Mean}, reduced {reduced.Mean}");
                Assert.True(glowing.CentroidX > reduced.CentroidX + 5, $"glow {glowing.CentroidX}, reduced {reduced.CentroidX}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void GpsStampsTheFramesLightsTheCalibrationLedAndTriggersInSlaveMode()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                provider.StartPreview();
                var dark = display.Next(3).Mean;
                // The calibration light adds a fixed level, 55 to 70 in the 8-bit mean.
                Named<DiscreteValuePropertyControl>(provider, new PropertyName("GPS Calibration LED")).Value = "On";
                var lit = display.Next(3).Mean;
                Named<DiscreteValuePropertyControl>(provider, new PropertyName("GPS")).Value = "On";
                display.Next(3);
                // Three frames after GPS is turned on, the status text shows the lock.
                var gpsInfo = provider.GetStatus(true).AdditionalInfo;

                var gps = provider.CaptureControl.GetControls().OfType<IGPSControl>().Single();
                // Slave mode starts three seconds ahead at one-second intervals, so ten frames
                // cannot come in under 1.5 seconds.
                gps.EnterGPSControl(DateTime.UtcNow.AddSeconds(3), TimeSpan.FromSeconds(1));
                var watch = Stopwatch.StartNew();
                display.Next(10);
                var slaveWait = watch.Elapsed;
                // Slave mode is left before the assertions, so a failing assertion does not leave
                // the camera waiting on GPS triggers.
                gps.ExitGPSControl();

                Assert.InRange(lit - dark, 55, 70); // 1000 ADU in 8 bits
                Assert.Equal("GPS: ***Locked***", gpsInfo);
                Assert.True(slaveWait > TimeSpan.FromSeconds(1.5), $"10 frames came {slaveWait} after the slave start was set 3 s ahead");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ForcedStillModeExposesSingleFrames()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = "MONO16";
                Exposure(provider).ExposureMs = 300;
                var stillMode = Named<DiscreteValuePropertyControl>(provider, new PropertyName("Force Still Mode"));
                stillMode.Value = "On";
                provider.StartPreview();
                display.Next(1);
                // Polls the remaining exposure ten times 40 ms apart and keeps the largest value;
                // single-frame exposures leave time remaining, live streaming reports 0.
                var still = Enumerable.Range(0, 10).Max(i => { Thread.Sleep(40); return GetQHYCCDExposureRemaining(provider.CameraHandle); });
                // Preview is stopped before still mode changes, and started again after the change
                // takes effect.
                provider.StopPreview("test");
                stillMode.Value = "Off";
                provider.StartPreview();
                display.Next(1);
                var live = Enumerable.Range(0, 10).Max(i => { Thread.Sleep(40); return GetQHYCCDExposureRemaining(provider.CameraHandle); });

                Assert.InRange(still, 1u, 300u);
                Assert.Equal(0u, live);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void BinningAndCaptureToSerGiveTheBinnedFrames()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = "MONO16";
                Named<BinPropertyControl>(provider, ControlNames.Binning).Value = "2x2";
                provider.StartPreview();
                var binned = display.Next(2);

                Assert.Equal(Tuple.Create(640, 480, 16), Tuple.Create(binned.Width, binned.Height, binned.BitDepth));
                // CaptureSer records five frames and returns width, height, bit depth and frame
                // count, which must match the binned preview.
                Assert.Equal(new[] { 640, 480, 16, 5 }, CameraTestDisplay.CaptureSer(provider, 5));
            }
            finally { Close(provider); }
        }
    }
}
