using System;
using System.Collections.Generic;
using System.Drawing;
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
    /// <summary>What one displayed frame looked like.</summary>
    public class CameraFrameStats
    {
        public int Width, Height, Planes, BitDepth, XBinning;
        public double Mean, CentroidX, CentroidY;
    }

    /// <summary>
    /// The program's preview panel for the camera plug-in tests (display and host of the camera's
    /// own windows), measuring each frame before the panel shows it.
    /// </summary>
    public class CameraTestDisplay : UI.PreviewPanel, IImageDisplay
    {
        private static readonly RenreVia.Models.Application Model = new RenreVia.Models.Application(null);
        private readonly List<CameraFrameStats> _frames = new List<CameraFrameStats>();

        /// <summary>
        /// The tests run one at a time (xunit.runner.json): Mono's GDI+ does not measure and draw
        /// on two threads at once, and every panel is a form that does.
        /// </summary>
        public CameraTestDisplay(RenreVia.Models.Application model = null) : base(model ?? Model, new RenreVia.ViewModels.ToolbarComboViewModel(() => true))
        {
        }

        /// <summary>
        /// Time Next gives the camera to make frames with new settings before it counts frames
        /// (a camera may show one frame more than once).
        /// </summary>
        public int SettleMs { get; set; }

        public new unsafe void DisplayFrame(FrameReference frameToDisplay)
        {
            var f = frameToDisplay.Frame;
            var s = new CameraFrameStats { Width = f.Info.Width, Height = f.Info.Height, Planes = f.Info.ColorPlanes, BitDepth = f.Info.BitDepth, XBinning = f.Info.XBinning };
            using (var lease = f.GetBufferLease())
            {
                var wide = f.Info.BytesPerPixel / Math.Max(1, s.Planes) > 1;
                long count = (long)s.Width * s.Height * s.Planes;
                double sum = 0, sx = 0, sy = 0;
                for (long i = 0; i < count; i++)
                {
                    double v = wide ? ((ushort*)lease.Buffer)[i] : ((byte*)lease.Buffer)[i];
                    long pixel = i / s.Planes;
                    sum += v;
                    sx += v * (pixel % s.Width);
                    sy += v * (pixel / s.Width);
                }
                s.Mean = sum / count;
                s.CentroidX = sum > 0 ? sx / sum : 0;
                s.CentroidY = sum > 0 ? sy / sum : 0;
            }
            lock (_frames)
            {
                _frames.Add(s);
                Monitor.PulseAll(_frames);
            }
            base.DisplayFrame(frameToDisplay);
        }

        /// <summary>
        /// Opens the one device the plug-in of that description lists, as the program does, with
        /// this display as its preview window.
        /// </summary>
        public ICaptureProvider Open(string providerDescription, out DeviceTagData device)
        {
            var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                .Single(e => e.ProviderDescription == providerDescription);
            device = enumerator.GetDevices().Single();
            var provider = enumerator.CreateCaptureProvider();
            provider.Initialize(this);
            provider.OpenDevice(device);
            return provider;
        }

        public static void Close(ICaptureProvider provider)
        {
            provider.StopPreview("test over");
            provider.CloseDevice();
            provider.Dispose();
        }

        /// <summary>
        /// Captures frames of the previewing camera to a SER file, as the capture button does, and
        /// reads its header back: width, height, bit depth, frame count. Checks that the file holds
        /// the header, the frames and one time stamp per frame.
        /// </summary>
        public static int[] CaptureSer(ICaptureProvider provider, int frames)
        {
            var path = Path.Combine(Path.GetTempPath(), "rv-cam-" + Guid.NewGuid().ToString("N"), "capture.ser");
            var format = provider.CaptureControl.GetControls().OfType<OutputFormatChooser>().Single();
            format.Value = format.AvailableValues.First(v => v.ToUpperInvariant().Contains("SER"));
            string error = null;
            provider.ErrorEvent += (sender, e) => error = e.Message + " " + e.Exception;
            Assert.True(provider.PrepareToCapture(new ExactFileNameProvider(path)), error);
            Assert.True(provider.RunCapture(frames), error);
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (provider.CapturedFrameCount < frames && DateTime.UtcNow < deadline)
                Thread.Sleep(20);
            Assert.True(provider.StopCapture() || !provider.Capturing);
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                Assert.Equal("LUCAM-RECORDER", System.Text.Encoding.ASCII.GetString(r.ReadBytes(14)));
                r.ReadInt32();
                var planes = r.ReadInt32() >= 100 ? 3 : 1; // RGB and BGR have three planes
                r.ReadInt32();
                var header = new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() };
                long frameBytes = (long)header[0] * header[1] * planes * (header[2] > 8 ? 2 : 1);
                Assert.Equal(178 + header[3] * frameBytes + header[3] * 8L, r.BaseStream.Length);
                return header;
            }
        }

        /// <summary>
        /// Runs the camera's cooler as the control panel does, on a simulated sensor that moves 1
        /// degree a second towards the target, or to 20 C when off: target 30 warms it, off brings
        /// it back, target -20 cools it.
        /// </summary>
        public static void AssertCoolerDrivesTemperature(ICaptureProvider provider)
        {
            T Control<T>(PropertyName name) where T : class, IBasePropertyControl =>
                provider.CaptureControl.GetControls().OfType<T>().First(c => c.Name == name);
            var cooler = Control<DiscreteValuePropertyControl>(ControlNames.Cooler);
            var target = Control<DoublePropertyControl>(ControlNames.TargetTemperature);
            var temperature = Control<DoubleReadOnlyPropertyControl>(ControlNames.Temperature);
            double Temperature() { temperature.Refresh(); return temperature.Value; }
            double After(int ms) { Thread.Sleep(ms); return Temperature(); }

            cooler.Value = "Off";
            target.Value = 30;
            cooler.Value = "On";
            var start = Temperature();
            var heated = After(1000);
            cooler.Value = "Off";
            var ambient = After(1000);
            var offPower = provider.GetStatus(true).ThermalStats.CoolerPower;
            target.Value = -20;
            cooler.Value = "On";
            var cooled = After(1000);

            Assert.True(heated > start + 0.5, $"target 30: {start} -> {heated}");
            Assert.True(ambient < heated - 0.3, $"cooler off: {heated} -> {ambient}");
            Assert.True(cooled < ambient - 0.5, $"target -20: {ambient} -> {cooled}");
            Assert.Equal(0, offPower); // the status text reads "Cooler at 0%"
        }

        /// <summary>
        /// Waits for frames made after now, skipping the one already in the camera's pipeline.
        /// </summary>
        public CameraFrameStats Next(int skip = 2, int timeoutMs = 30000)
        {
            if (SettleMs > 0)
                Thread.Sleep(SettleMs);
            lock (_frames)
            {
                var target = _frames.Count + skip;
                var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (_frames.Count < target)
                {
                    var left = deadline - DateTime.UtcNow;
                    Assert.True(left > TimeSpan.Zero, "No frame arrived from the camera");
                    Monitor.Wait(_frames, left);
                }
                return _frames[_frames.Count - 1];
            }
        }
    }
}
