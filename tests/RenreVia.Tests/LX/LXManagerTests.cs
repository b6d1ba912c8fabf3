using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.LXMod.LX;
using RenreVia.Properties;
using Xunit;

namespace RenreVia.Tests.LX
{
    /// <summary>
    /// Long exposures of an LX-modified webcam: the LX manager of an SPCLXCapture installs its
    /// capture transform, which times each exposure on the LX control and keeps only the frame
    /// read out after it.
    /// </summary>
    [Collection("Registry")] // the parallel port's writes are read back
    public class LXManagerTests
    {
        [Fact]
        public void LongExposureIsTimedOnTheLXControlAndOnlyReadOutFramesAreSaved()
        {
            string savedType = Settings.Default.LXControlType, savedConfig = Settings.Default.LXControlConfig;
            var folder = Path.Combine(Path.GetTempPath(), "rv-lx-" + Guid.NewGuid().ToString("N"));
            var pixels = new byte[8 * 6 * 3];
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                RecordingLXControl.Select();
                var cap = new SPCLXCapture();
                using (var manager = new LXManager(cap, null))
                {
                    manager.LXExposureControl.Value = 0.5; // seconds: far past a webcam's longest frame
                    Assert.True(manager.EnableLXMode(new Size(8, 6)));
                    var transform = Assert.IsType<LXCaptureTransform>(cap.CaptureTransform);

                    var fnp = new TemplatedFilenameProvider(folder, new TemplateSet { SequenceTemplate = "lx_{Index:3}" }, new FilenameParameters());
                    fnp.Initialize(FileNameProviderModes.Sequence, ".png");
                    RecordingLXControl.Clear(idle: true);
                    Assert.True(manager.StartCapturing(fnp, new Size(8, 6)));

                    // 10 frames a second, the fastest the LX capture allows, for 1 s.
                    var frames = 0;
                    for (var i = 0; i < 10; i++)
                    {
                        var info = new FrameInfo(8, 6, ColourSpaceId.RGB, 3, 8, 3, 8, false, null, null) { XBinning = 1, YBinning = 1 };
                        using (var frame = new BufferFrame(info, handle.AddrOfPinnedObject(), (uint)pixels.Length).ToDisposableFrame())
                        {
                            transform.TransformFrame(frame);
                        }
                        frames++;
                        Thread.Sleep(100);
                    }
                    manager.StopCapturing();

                    var calls = RecordingLXControl.Calls();
                    var starts = calls.Where(c => c.Call == "Start").Select(c => c.Seconds).ToList();
                    var stops = calls.Where(c => c.Call == "Stop").Select(c => c.Seconds).ToList();
                    Assert.Equal(2, starts.Count);
                    Assert.Single(stops);
                    Assert.InRange(stops[0] - starts[0], 0.5, 0.8);
                    // The amplifier is off while integrating and back on for the read-out.
                    Assert.Equal(new[] { "AmpOff True", "Start", "Stop", "AmpOff False", "AmpOff True", "Start" }, calls.Select(c => c.Call).ToArray());

                    Assert.Equal(1, manager.NumCapturedFrames);
                    Assert.Single(Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories));
                    Assert.True(frames > manager.NumCapturedFrames);
                }
            }
            finally
            {
                handle.Free();
                Settings.Default.LXControlType = savedType;
                Settings.Default.LXControlConfig = savedConfig;
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
