/*
 * Drives the ASI camera plug-in end to end against a simulated camera. The enumerator is found
 * through InterfaceFactory, and a CameraTestDisplay opens a provider. Each test changes controls
 * and then reads frames back through the display, checking size, depth, means or centroids.
 * Because the camera reopens with the settings it was closed with, most tests call Plain first to
 * reset every frame-changing control. Each test that opens a provider closes it in finally. A few
 * checks bypass the plug-in and read the camera through ASICameraDll or the simulated ST4
 * counters.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The ZWO ASI plug-in (RenreVia.Cameras.ASI) joined as the program joins it: InterfaceFactory
    /// finds ASIDeviceEnumerator by the assembly attribute, and its ICaptureProvider opens the
    /// camera that the ASICamera2 stand-in simulates (1280x960, colour, 12-bit).
    /// </summary>
    [Collection("ASICameras")]
    public class ASICameraTests
    {
        private static IDeviceEnumerator FindEnumerator()
        {
            // Single fails the test if no enumerator, or more than one, reports this description.
            return new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "ZWO ASI Cameras");
        }

        private static ICaptureProvider Open(CameraTestDisplay display)
        {
            var provider = display.Open("ZWO ASI Cameras", out _);
            // HasDevice confirms that a camera was actually opened, not just that a provider was
            // created.
            Assert.True(provider.HasDevice());
            return provider;
        }

        private static void Close(ICaptureProvider provider) => CameraTestDisplay.Close(provider);

        /// <summary>
        /// First rather than Single: if several exposure controls exist, only the first is used.
        /// </summary>
        private static IExposurePropertyControl Exposure(ICaptureProvider provider) =>
            provider.CaptureControl.GetControls().OfType<IExposurePropertyControl>().First();

        /// <summary>Sets the colour space (the program keeps the last one used in its profile).</summary>
        private static void ColourSpace(ICaptureProvider provider, string name) =>
            provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = name;

        /// <summary>
        /// Picks a control by both type and name, because several controls share a type; flip,
        /// cooler and high-speed mode are all DiscreteValuePropertyControl.
        /// </summary>
        private static T Control<T>(ICaptureProvider provider, PropertyName name) where T : IBasePropertyControl =>
            provider.CaptureControl.GetControls().OfType<T>().Single(c => c.Name == name);

        /// <summary>
        /// The cast throws if the control found for this id is not an IntPropertyControl.
        /// </summary>
        private static IntPropertyControl Int(ICaptureProvider provider, CommonPropertyIDs id) =>
            (IntPropertyControl)provider.CaptureControl.Find(id);

        /// <summary>
        /// Sets every control that changes the frame (the camera reopens with the values it was
        /// closed with): full sensor, bin 1, no flip, gain and offset 0, neutral white balance.
        /// </summary>
        private static void Plain(ICaptureProvider provider, string colourSpace, int exposureMs)
        {
            ColourSpace(provider, colourSpace);
            Exposure(provider).ExposureMs = exposureMs;
            Control<BinPropertyControl>(provider, ControlNames.Binning).Value = "1";
            // Bin 1 with 1280x960 is the whole simulated sensor, the size that the preview and
            // flip tests expect.
            provider.CaptureControl.GetControls().OfType<CustomResolutionControlBase>().Single().Value = "1280x960";
            Control<DiscreteValuePropertyControl>(provider, ControlNames.Flip).Value = "None";
            Int(provider, CommonPropertyIDs.Gain).Value = 0;
            Int(provider, CommonPropertyIDs.Brightness).Value = 0;
            // 50 is the neutral white balance; OffsetAndWhiteBalanceChangeTheLevels raises each
            // channel to 99 from here.
            Int(provider, CommonPropertyIDs.WhiteBalanceRed).Value = 50;
            Int(provider, CommonPropertyIDs.WhiteBalanceBlue).Value = 50;
        }

        /// <summary>A control's value in the camera, read through the SDK.</summary>
        private static int Device(ASICameraDll.ControlType type)
        {
            // Camera index 0 is the only simulated device, matching the DeviceTag 0 checked below;
            // the second output is discarded.
            Assert.Equal(ASICameraDll.ErrorCode.Success, ASICameraDll.GetControlValue(0, type, out var value, out _));
            return value;
        }

        /// <summary>Milliseconds the ASICamera2 stand-in's ST4 port has guided the mount in a direction.</summary>
        [DllImport("libASICamera2.so")] private static extern int ASIStubGuidedMs(int direction);

        [Fact]
        public void EnumeratorFoundByAttributeListsTheCamera()
        {
            // Single also requires that the enumerator lists exactly one device.
            var device = FindEnumerator().GetDevices().Single();

            Assert.Equal("ZWO ASI Simulator", device.DeviceName);
            Assert.Equal(0, device.DeviceTag);
        }

        [Fact]
        public void PreviewDeliversFramesOfTheChosenColourSpace()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Plain(provider, "RAW8", 20);
                provider.StartPreview();
                var raw8 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 8), Tuple.Create(raw8.Width, raw8.Height, raw8.BitDepth));

                // The colour space is switched while preview runs, without StopPreview, and the
                // following frames must already carry 16 bits.
                ColourSpace(provider, "RAW16");
                var raw16 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 16), Tuple.Create(raw16.Width, raw16.Height, raw16.BitDepth));
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ExposureAndGainChangeTheBrightness()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Plain(provider, "RAW8", 40);
                var gain = Int(provider, CommonPropertyIDs.Gain);
                provider.StartPreview();
                // Means are taken at 40 ms and then at 20 ms. A purely linear response would give
                // a ratio of 0.5, and the asserted range is 0.4 to 0.65 around it.
                var longer = display.Next(6).Mean;
                Exposure(provider).ExposureMs = 20;
                var shorter = display.Next(6).Mean;
                // Gain 200 against gain 0 must lift the mean by more than half.
                gain.Value = 200;
                var gained = display.Next(6).Mean;

                Assert.InRange(shorter / longer, 0.4, 0.65);
                Assert.True(gained > shorter * 1.5, $"gain 200 gave {gained}, gain 0 gave {shorter}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void OffsetAndWhiteBalanceChangeTheLevels()
        {
            var display = new CameraTestDisplay { SettleMs = 100 };
            var provider = Open(display);
            try
            {
                Plain(provider, "RAW16", 40);
                provider.StartPreview();
                var plain = display.Next(4).Mean;
                // Brightness acts as the offset here. It goes back to 0 before white balance is
                // tested, so each reading differs from plain in one control only.
                Int(provider, CommonPropertyIDs.Brightness).Value = 50;
                var offset = display.Next(4).Mean;
                Int(provider, CommonPropertyIDs.Brightness).Value = 0;
                Int(provider, CommonPropertyIDs.WhiteBalanceRed).Value = 99;
                var red = display.Next(4).Mean;
                Int(provider, CommonPropertyIDs.WhiteBalanceRed).Value = 50;
                Int(provider, CommonPropertyIDs.WhiteBalanceBlue).Value = 99;
                var blue = display.Next(4).Mean;

                // offset 50 adds 200 ADU (x16 in RAW16); each white balance doubles a quarter of the Bayer pixels
                Assert.InRange(offset - plain, 3000, 3400);
                // If a quarter of the pixels doubles, the mean becomes 0.75*m + 0.25*2m = 1.25m;
                // 1.15 to 1.35 brackets that for both red and blue.
                Assert.InRange(red / plain, 1.15, 1.35);
                Assert.InRange(blue / plain, 1.15, 1.35);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void BinningResolutionPanAndTiltChangeTheFrame()
        {
            var display = new CameraTestDisplay { SettleMs = 100 };
            var provider = Open(display);
            try
            {
                Plain(provider, "RAW8", 20);
                // Binning 2 without changing resolution halves the full 1280x960 to 640x480.
                Control<BinPropertyControl>(provider, ControlNames.Binning).Value = "2";
                provider.StartPreview();
                var binned = display.Next(3);
                Assert.Equal(Tuple.Create(640, 480), Tuple.Create(binned.Width, binned.Height));

                // flipped both ways, pan and tilt count from the right and bottom edges of the sensor
                var flip = Control<DiscreteValuePropertyControl>(provider, ControlNames.Flip);
                flip.Value = "Both";
                Control<BinPropertyControl>(provider, ControlNames.Binning).Value = "1";
                // Back at bin 1, a 640x480 region covers a quarter of the sensor; pan and tilt
                // then place it.
                provider.CaptureControl.GetControls().OfType<CustomResolutionControlBase>().Single().Value = "640x480";
                Int(provider, CommonPropertyIDs.Pan).Value = 0;
                Int(provider, CommonPropertyIDs.Tilt).Value = 0;
                var bottomRight = display.Next(3);
                Assert.Equal(Tuple.Create(640, 480), Tuple.Create(bottomRight.Width, bottomRight.Height));
                // With both flips, pan 640 moves the region onto the sensor's left half, so its
                // mean must fall.
                Int(provider, CommonPropertyIDs.Pan).Value = 640;
                var bottomLeft = display.Next(3).Mean;
                Int(provider, CommonPropertyIDs.Tilt).Value = 480;
                var topLeft = display.Next(3).Mean;
                flip.Value = "None";
                Int(provider, CommonPropertyIDs.Pan).Value = 0;
                Int(provider, CommonPropertyIDs.Tilt).Value = 0;
                // Unflipped at pan and tilt 0, the region is the sensor's top left again and must
                // match the flipped top-left reading within half a level.
                var unflippedTopLeft = display.Next(3).Mean;

                // the simulated sky brightens to the right and downwards
                Assert.True(bottomRight.Mean > bottomLeft * 1.5, $"bottom right {bottomRight.Mean}, bottom left {bottomLeft}");
                Assert.True(bottomLeft > topLeft * 1.1, $"bottom left {bottomLeft}, top left {topLeft}");
                Assert.InRange(unflippedTopLeft, topLeft - 0.5, topLeft + 0.5);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void FlipMirrorsTheFrame()
        {
            var display = new CameraTestDisplay { SettleMs = 100 };
            var provider = Open(display);
            try
            {
                Plain(provider, "RAW8", 20);
                var flip = Control<DiscreteValuePropertyControl>(provider, ControlNames.Flip);
                provider.StartPreview();
                var none = display.Next(3);
                flip.Value = "Horiz";
                var horiz = display.Next(3);
                flip.Value = "Both";
                var both = display.Next(3);

                // the sky brightens to the right and downwards: its centroid moves to the mirrored place
                Assert.True(none.CentroidX > 640 && none.CentroidY > 480, $"{none.CentroidX},{none.CentroidY}");
                // Mirroring maps x to 1279 - x on 1280 columns. A centroid at 800 becomes 479, and
                // two pixels either way are allowed; Y must stay put.
                Assert.InRange(horiz.CentroidX, 1279 - none.CentroidX - 2, 1279 - none.CentroidX + 2);
                Assert.InRange(horiz.CentroidY, none.CentroidY - 2, none.CentroidY + 2);
                // With both flips, y maps to 959 - y on 960 rows.
                Assert.InRange(both.CentroidY, 959 - none.CentroidY - 2, 959 - none.CentroidY + 2);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void CoolerDrivesTheTemperatureAndUsbSettingsReachTheCamera()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                // Off, then target, then On: cooling toward -10 C runs only from the moment the
                // cooler is switched on.
                var cooler = Control<DiscreteValuePropertyControl>(provider, ControlNames.Cooler);
                cooler.Value = "Off";
                Int(provider, CommonPropertyIDs.TargetTemperature).Value = -10;
                cooler.Value = "On";
                // Over 1.5 s at 1 C a second, 20 C falls to about 5 C, which is 50 tenths. The
                // range -100 to 190 only requires some cooling and no overshoot past the target.
                Thread.Sleep(1500);
                var cooled = Device(ASICameraDll.ControlType.Temperature);
                cooler.Value = "Off";
                Thread.Sleep(1000);
                var warmed = Device(ASICameraDll.ControlType.Temperature);

                // tenths of a degree: from 20 C toward -10 C at 1 C/s, then back toward 20 C
                Assert.InRange(cooled, -100, 190);
                // After 1 s off, the sensor must have warmed by at least half a degree without
                // passing 20 C.
                Assert.InRange(warmed, cooled + 5, 200);

                // TurboUSB is read back as the SDK's bandwidth overload value and HighSpeedMode
                // Off/On as 0/1, both straight from the camera.
                Control<IntPropertyControl>(provider, ControlNames.TurboUSB).Value = 40;
                Control<DiscreteValuePropertyControl>(provider, ControlNames.HighSpeedMode).Value = "Off";
                Assert.Equal(Tuple.Create(40, 0), Tuple.Create(Device(ASICameraDll.ControlType.BandwidthOverload), Device(ASICameraDll.ControlType.HighSpeedMode)));
                Control<IntPropertyControl>(provider, ControlNames.TurboUSB).Value = 90;
                Control<DiscreteValuePropertyControl>(provider, ControlNames.HighSpeedMode).Value = "On";
                Assert.Equal(Tuple.Create(90, 1), Tuple.Create(Device(ASICameraDll.ControlType.BandwidthOverload), Device(ASICameraDll.ControlType.HighSpeedMode)));
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ST4PulsesGuideTheMount()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                var st4 = provider.CaptureControl.GetControls().OfType<IST4GuideControl>().Single();
                // The durations are milliseconds. The asserts read direction 0 for the north pulse
                // and 3 for the west one, while 1 and 2 were never pulsed and must read 0.
                st4.GuideOn(GuideDirection.North, 200);
                st4.GuideOn(GuideDirection.West, 100);
                st4.GuideOff();

                // The upper bounds allow a pulse to run longer than asked; they require only that
                // it was not cut short.
                Assert.InRange(ASIStubGuidedMs(0), 190, 1000);
                Assert.Equal(0, ASIStubGuidedMs(1));
                Assert.Equal(0, ASIStubGuidedMs(2));
                Assert.InRange(ASIStubGuidedMs(3), 90, 500);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void CaptureWritesTheCameraFramesToASerFile()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                // A 10 ms RAW16 exposure at bin 2; one frame is awaited so preview is running
                // before the capture starts.
                Plain(provider, "RAW16", 10);
                Control<BinPropertyControl>(provider, ControlNames.Binning).Value = "2";
                provider.StartPreview();
                display.Next(1);

                // the binned size, and the 12 bits of the camera's ADC that RAW16 carries
                Assert.Equal(new[] { 640, 480, 12, 5 }, CameraTestDisplay.CaptureSer(provider, 5));
            }
            finally { Close(provider); }
        }
    }
}
