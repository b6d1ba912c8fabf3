using System;
using System.IO;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.QHY;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>
    /// The QHY plug-in (RenreVia.Cameras.QHY) joined as the program joins it: InterfaceFactory finds
    /// QHYDeviceEnumerator by the assembly attribute, and its ICaptureProvider opens the camera that
    /// the qhyccd stand-in simulates (QHY178M, 1280x960 mono, 5-slot filter wheel).
    /// </summary>
    [Collection("QHYCameras")]
    public class QHYCameraTests
    {
        private static IDeviceEnumerator FindEnumerator()
        {
            return new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "QHY Cameras");
        }

        /// <summary>
        /// Opens the camera as the program does, with the device the enumerator lists through the
        /// out-of-process finder (Renrevia.CameraFinder.exe running QHYCameraFinder).
        /// </summary>
        private static ICaptureProvider Open(CameraTestDisplay display)
        {
            var provider = display.Open("QHY Cameras", out _);
            Assert.True(provider.HasDevice());
            return provider;
        }

        private static void Close(ICaptureProvider provider) => CameraTestDisplay.Close(provider);

        private static IExposurePropertyControl Exposure(ICaptureProvider provider) =>
            provider.CaptureControl.GetControls().OfType<IExposurePropertyControl>().First();

        [Fact]
        public void EnumeratorListsTheCameraThroughTheOutOfProcessFinder()
        {
            var device = FindEnumerator().GetDevices().Single();

            Assert.Equal("QHY178M", device.DeviceName);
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
                var mono8 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 8), Tuple.Create(mono8.Width, mono8.Height, mono8.BitDepth));

                provider.CaptureControl.GetControls().OfType<ColourSpacePropertyControl>().Single().Value = "MONO16";
                var mono16 = display.Next(3);
                Assert.Equal(Tuple.Create(1280, 960, 16), Tuple.Create(mono16.Width, mono16.Height, mono16.BitDepth));
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ExposureGainAndFilterWheelControlTheCamera()
        {
            var display = new CameraTestDisplay();
            var provider = Open(display);
            try
            {
                var gain = (IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                Exposure(provider).ExposureMs = 40;
                provider.StartPreview();
                var longer = display.Next(6).Mean;
                Exposure(provider).ExposureMs = 20;
                var shorter = display.Next(6).Mean;
                gain.Value = 20;
                var gained = display.Next(6).Mean;

                Assert.InRange(shorter / longer, 0.4, 0.65);
                Assert.True(gained > shorter * 1.5, $"gain 20 gave {gained}, gain 0 gave {shorter}");

                var wheel = (IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.FilterWheel);
                Assert.Equal(5, wheel.AvailableValues.Count());
                var third = wheel.AvailableValues.ElementAt(2);
                wheel.Value = third;
                wheel.Refresh();
                Assert.Equal(third, wheel.Value);
            }
            finally { Close(provider); }
        }

        [Fact]
        public void CaptureWritesTheFramesToAFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "rv-qhy-" + Guid.NewGuid().ToString("N"), "capture.ser");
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
