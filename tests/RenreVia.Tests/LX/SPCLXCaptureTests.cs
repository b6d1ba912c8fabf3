/*
 * Drives the LX path through device enumeration. It turns LX on for the simulated webcam, picks
 * the enumerator whose description is "LX Modified DirectShow Cameras", and opens its one device
 * at 320x240 with a 0.5 s exposure. During a 1.3 s capture it records the line changes of the
 * parallel LX control, then counts the PNG files saved. The finally block puts back the LX control
 * settings and the webcam's LX flag, so other tests in the Registry collection find them
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.NewDirectShow;
using RenreVia.Properties;
using Xunit;

namespace RenreVia.Tests.LX
{
    /// <summary>
    /// The DirectShowLib stand-in's simulated webcam switched to LX mode: the LX-modified camera
    /// list offers it, and an LX capture over its live frames, timed on the LX control, saves only
    /// the frames read out after each long exposure.
    /// </summary>
    [Collection("Registry")]
    public class SPCLXCaptureTests
    {
        [Fact]
        public void LXModeWebcamKeepsTheFrameReadOutAfterEachExposure()
        {
            // The LX control type and config are persisted settings, so their values are kept here
            // and restored in finally.
            string savedType = Settings.Default.LXControlType, savedConfig = Settings.Default.LXControlConfig;
            var folder = Path.Combine(Path.GetTempPath(), "rv-lxcam-" + Guid.NewGuid().ToString("N"));
            // LX mode is switched on before the enumerator is asked for devices, and Single below
            // requires exactly one device.
            CaptureProvider.SetLXEnabled("Simulated Webcam", true);
            ICaptureProvider provider = null;
            try
            {
                var enumerator = new InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute>().Execute()
                    .Single(e => e.ProviderDescription == "LX Modified DirectShow Cameras");
                var dtd = enumerator.GetDevices().Single();
                RecordingLXControl.Select();
                var display = new Cameras.CameraTestDisplay();
                provider = enumerator.CreateCaptureProvider();
                provider.Initialize(display);
                provider.OpenDevice(dtd);
                ((IDiscreteValuePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Resolution)).Value = "320x240";
                ((IDoublePropertyControl)provider.CaptureControl.Find(CommonPropertyIDs.Exposure)).Value = 0.5; // seconds
                provider.StartPreview();
                // Waiting for a preview frame confirms that the 320x240 resolution is in effect
                // before the capture is prepared.
                Assert.Equal(320, display.Next().Width);

                var fnp = new TemplatedFilenameProvider(folder, new TemplateSet { SequenceTemplate = "lx_{Index:3}" }, new FilenameParameters());
                // Without idle, Clear takes the port's present value as the baseline, so Calls
                // reports only line changes made by this capture.
                RecordingLXControl.Clear();
                Assert.True(provider.PrepareToCapture(fnp));
                Assert.True(provider.RunCapture(null));
                // 1.3 s allows at most two 0.5 s exposures plus their read-outs, which the range
                // on the saved count allows for.
                Thread.Sleep(1300);
                provider.StopCapture();

                Assert.Contains(RecordingLXControl.Calls(), c => c.Call == "Stop");
                var saved = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories).Length;
                Assert.InRange(saved, 1, 2); // 30 frames a second arrive; one per 0.5 s exposure is kept
            }
            finally
            {
                // The provider is null if the enumerator lookup or creation threw, so cleanup only
                // stops and closes one that exists.
                if (provider != null)
                {
                    provider.StopPreview("test over");
                    provider.CloseDevice();
                }
                Settings.Default.LXControlType = savedType;
                Settings.Default.LXControlConfig = savedConfig;
                CaptureProvider.SetLXEnabled("Simulated Webcam", false);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
