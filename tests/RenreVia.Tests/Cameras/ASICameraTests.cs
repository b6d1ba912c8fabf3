using System;
using System.Collections.Generic;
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
        /// <summary>Stands in for the preview window: keeps each frame's size, depth and mean.</summary>
        private class MeasuringDisplay : IImageDisplay
        {
            private readonly List<Tuple<int, int, int, double>> _frames = new List<Tuple<int, int, int, double>>();
            public System.Drawing.Point Location { get; set; }
            public System.Drawing.Size Size { get; set; }

            public unsafe void DisplayFrame(FrameReference frameToDisplay)
            {
                using (frameToDisplay)
                {
                    var f = frameToDisplay.Frame;
                    long count = (long)f.Info.Width * f.Info.Height * f.Info.ColorPlanes;
                    double sum = 0;
                    using (var lease = f.GetBufferLease())
                        for (long i = 0; i < count; i++)
                            sum += f.Info.BitDepth > 8 ? ((ushort*)lease.Buffer)[i] : ((byte*)lease.Buffer)[i];
                    lock (_frames)
                    {
                        _frames.Add(Tuple.Create(f.Info.Width, f.Info.Height, f.Info.BitDepth, sum / count));
                        Monitor.PulseAll(_frames);
                    }
                }
            }

            /// <summary>A frame made after now (the ones already in the pipeline are skipped).</summary>
            public Tuple<int, int, int, double> Next(int skip = 3)
            {
                lock (_frames)
                {
                    var target = _frames.Count + skip;
                    var deadline = DateTime.UtcNow.AddSeconds(20);
                    while (_frames.Count < target)
                    {
                        Assert.True(DateTime.UtcNow < deadline, "No frame arrived from the ASI camera");
                        Monitor.Wait(_frames, TimeSpan.FromMilliseconds(200));
                    }
                    return _frames[_frames.Count - 1];
                }
            }
        }

        private static IDeviceEnumerator FindEnumerator()
        {
            return new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == "ZWO ASI Cameras");
        }

        private static ICaptureProvider Open(MeasuringDisplay display)
        {
            var enumerator = FindEnumerator();
            var provider = enumerator.CreateCaptureProvider();
            provider.Initialize(display);
            provider.OpenDevice(enumerator.GetDevices().Single());
            Assert.True(provider.HasDevice());
            return provider;
        }

        private static void Close(ICaptureProvider provider)
        {
            provider.StopPreview("test over");
            provider.CloseDevice();
            provider.Dispose();
        }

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
            var display = new MeasuringDisplay();
            var provider = Open(display);
            try
            {
                Exposure(provider).ExposureMs = 20;
                ColourSpace(provider, "RAW8");
                provider.StartPreview();
                var raw8 = display.Next();
                Assert.Equal(Tuple.Create(1280, 960, 8), Tuple.Create(raw8.Item1, raw8.Item2, raw8.Item3));

                ColourSpace(provider, "RAW16");
                var raw16 = display.Next();
                Assert.Equal(Tuple.Create(1280, 960, 16), Tuple.Create(raw16.Item1, raw16.Item2, raw16.Item3));
            }
            finally { Close(provider); }
        }

        [Fact]
        public void ExposureAndGainChangeTheBrightness()
        {
            var display = new MeasuringDisplay();
            var provider = Open(display);
            try
            {
                var gain = (IntPropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Gain);
                gain.Value = 0;
                ColourSpace(provider, "RAW8");
                Exposure(provider).ExposureMs = 40;
                provider.StartPreview();
                var longer = display.Next(6).Item4;
                Exposure(provider).ExposureMs = 20;
                var shorter = display.Next(6).Item4;
                gain.Value = 200;
                var gained = display.Next(6).Item4;

                Assert.InRange(shorter / longer, 0.4, 0.65);
                Assert.True(gained > shorter * 1.5, $"gain 200 gave {gained}, gain 0 gave {shorter}");
            }
            finally { Close(provider); }
        }

        [Fact]
        public void CaptureWritesTheFramesToAFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "rv-asi-" + Guid.NewGuid().ToString("N"), "capture.ser");
            var display = new MeasuringDisplay();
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
