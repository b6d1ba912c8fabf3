using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Cameras
{
    /// <summary>What one displayed frame looked like.</summary>
    public class CameraFrameStats
    {
        public int Width, Height, Planes, BitDepth;
        public double Mean;
    }

    /// <summary>
    /// Stands in for the preview window of the camera plug-in tests: measures each frame shown and
    /// lets it go.
    /// </summary>
    public class CameraTestDisplay : IImageDisplay
    {
        private readonly List<CameraFrameStats> _frames = new List<CameraFrameStats>();
        public Point Location { get; set; }
        public Size Size { get; set; }

        public unsafe void DisplayFrame(FrameReference frameToDisplay)
        {
            using (frameToDisplay)
            {
                var f = frameToDisplay.Frame;
                var s = new CameraFrameStats { Width = f.Info.Width, Height = f.Info.Height, Planes = f.Info.ColorPlanes, BitDepth = f.Info.BitDepth };
                using (var lease = f.GetBufferLease())
                {
                    var wide = f.Info.BytesPerPixel / Math.Max(1, s.Planes) > 1;
                    long count = (long)s.Width * s.Height * s.Planes;
                    double sum = 0;
                    for (long i = 0; i < count; i++)
                        sum += wide ? ((ushort*)lease.Buffer)[i] : ((byte*)lease.Buffer)[i];
                    s.Mean = sum / count;
                }
                lock (_frames)
                {
                    _frames.Add(s);
                    Monitor.PulseAll(_frames);
                }
            }
        }

        /// <summary>
        /// Waits for frames made after now, skipping the one already in the camera's pipeline.
        /// </summary>
        public CameraFrameStats Next(int skip = 2, int timeoutMs = 30000)
        {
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
