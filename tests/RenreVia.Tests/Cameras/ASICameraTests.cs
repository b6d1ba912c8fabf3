using System;
using System.IO;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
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
            return new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "ZWO ASI Cameras");
        }

        private static ICaptureProvider Open(CameraTestDisplay display)
        {
            var provider = display.Open("ZWO ASI Cameras", out _);
            Assert.True(provider.HasDevice());
            return provider;
        }

        private static void Close(ICaptureProvider provider) => CameraTestDisplay.Close(provider);

        private static IExposurePropertyControl Exposure(ICaptureProvider provider) =>
            provider.CaptureControl.GetControls().OfType<IExposurePropertyControl>().First();

        /// <summary>Sets the colour space (the program keeps the last one used in its profile).</summary>
        private static void ColourSpace(ICaptureProvider provider, string name) =>
            provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = name;

        [Fact]
        public void EnumeratorFoundByAttributeListsTheCamera()
        {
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
                Exposure(provider).ExposureMs = 20;
                ColourSpace(provider, "RAW8");
                provider.StartPreview();
                var raw8 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 8), Tuple.Create(raw8.Width, raw8.Height, raw8.BitDepth));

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
                var gain = (IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                ColourSpace(provider, "RAW8");
                Exposure(provider).ExposureMs = 40;
                provider.StartPreview();
                var longer = display.Next(6).Mean;
                Exposure(provider).ExposureMs = 20;
                var shorter = display.Next(6).Mean;
                gain.Value = 200;
                var gained = display.Next(6).Mean;

                Assert.InRange(shorter / longer, 0.4, 0.65);
                Assert.True(gained > shorter * 1.5, $"gain 200 gave {gained}, gain 0 gave {shorter}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void CaptureWritesTheFramesToAFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "rv-asi-" + Guid.NewGuid().ToString("N"), "capture.ser");
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 10;
                provider.StartPreview();
                display.Next(1);

                Assert.True(provider.PrepareToCapture(new ExactFileNameProvider(path)));
                Assert.True(provider.RunCapture(5));
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (provider.CapturedFrameCount < 5 && DateTime.UtcNow < deadline)
                    Thread.Sleep(20);
                Assert.True(provider.StopCapture() || !provider.Capturing);
            }
            finally { Close(provider); }

            var written = Directory.GetFiles(Path.GetDirectoryName(path)).Single();
            Assert.True(new FileInfo(written).Length >= 5L * 1280 * 960, $"{written} holds {new FileInfo(written).Length} bytes");
        }
    }
}
