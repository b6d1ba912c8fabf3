/*
 * Checks how frames reach the screen: the lookup-table caches of the level stretch,
 * GammaPictureBox and NativeGammaPictureBox painting a 4x1 frame, and DisplayFrameSink. The sink
 * hands a stretched bitmap to an IBitmapFrameDisplay and reports raw pixel values. BitmapDisplay
 * takes the display's place here, and its Shown task completes with the first bitmap it accepts.
 * The async tests wait on that task for at most 5 seconds.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// Frames shown with levels (black 0.2, white 0.6): samples at or below black go black, at or
    /// above white go white.
    /// </summary>
    public class DisplayTests
    {
        /// <summary>
        /// These samples are 0.0, 0.2, 0.6 and 1.0 of 255. With black at 0.2 and white at 0.6 they
        /// fall on or beyond the two levels, so a stretched row is expected as 0, 0, 255, 255.
        /// </summary>
        private static readonly byte[] Samples = { 0, 51, 153, 255 };

        /// <summary>
        /// A bitmap display that keeps what it is shown, after refusing the first Failures frames.
        /// </summary>
        private class BitmapDisplay : IBitmapFrameDisplay
        {
            /// <summary>
            /// Completed by the first accepted bitmap. TrySetResult lets later frames through
            /// without throwing.
            /// </summary>
            public readonly TaskCompletionSource<Bitmap> Shown = new TaskCompletionSource<Bitmap>();
            public int Failures;
            public IWin32Window Window { get; set; }
            public void Clear() { }
            public event EventHandler<EventArgs> Invalidate { add { } remove { } }
            public Task<Bitmap> DisplayBitmap(Bitmap image, Size imageSize, bool useBilinear)
            {
                // The check uses post-decrement, so with Failures = 1 the first call throws and
                // the second succeeds.
                if (Failures-- > 0)
                    throw new InvalidOperationException("The display is closed");
                Shown.TrySetResult(image);
                return Task.FromResult<Bitmap>(null);
            }
            public LockedLease<Bitmap> GetBitmapLease() => null;
            public bool UseBilinear => false;
            public Size ImageSize => Size.Empty;
        }

        /// <summary>
        /// Reads the red channel of row 0, which equals the level for grey output.
        /// </summary>
        private static byte[] Row(Bitmap bitmap)
        {
            var row = new byte[bitmap.Width];
            for (var x = 0; x < row.Length; x++)
                row[x] = bitmap.GetPixel(x, 0).R;
            return row;
        }

        [Fact]
        public void LookupTablesForOtherLevelCountsAreNotTakenFromTheOtherCache()
        {
            // The 8-bit table of 4096 entries is requested after the 256-level table. The next
            // 4096-level request must return 4096 entries, not a table cached for another size.
            var stretch = new GammaLevelStretch(0, 0.5, 1);
            stretch.GetLookupTable(256, 256);
            stretch.GetLookupTable8(4096);
            Assert.Equal(4096, stretch.GetLookupTable(4096, 256).Length);
        }

        [Fact]
        public void GammaPictureBoxShowsTheFrameStretchedToItsLevels()
        {
            using (var box = new GammaPictureBox { Size = new Size(4, 1) })
            {
                box.BlackPoint = 0.2;
                box.WhitePoint = 0.6;
                box.DisplayFrame(FrameReference.Attach(TestFrames.Make(4, 1, ColourSpaceId.Mono, 1, 8, Samples)));
                var row = Row((Bitmap)box.Image);
                Assert.Equal(new byte[] { 0, 0, 255, 255 }, row);
            }
        }

        /// <summary>
        /// NativeGammaPictureBox paints the raw frame through frameflt's Draw, level for level.
        /// </summary>
        [Fact]
        public void NativeGammaPictureBoxDrawsTheFrameThroughFrameFlt()
        {
            var type = typeof(GammaPictureBox).Assembly.GetType("RenreVia.Base.NativeGammaPictureBox");
            using (var box = (PictureBox)Activator.CreateInstance(type))
            using (var bitmap = new Bitmap(4, 1))
            {
                box.Size = new Size(4, 1);
                ((IImageDisplay)box).DisplayFrame(FrameReference.Attach(TestFrames.Make(4, 1, ColourSpaceId.Mono, 1, 8, Samples)));
                // DrawToBitmap renders the control into the bitmap, so Row reads what the control
                // paints.
                box.DrawToBitmap(bitmap, new Rectangle(0, 0, 4, 1));
                Assert.Equal(Samples, Row(bitmap));
            }
        }

        [Fact]
        public async Task DisplayFrameSinkSendsTheStretchedBitmapAndReadsBackTheRawPixel()
        {
            var display = new BitmapDisplay();
            using (var sink = new DisplayFrameSink())
            {
                sink.AttachToUI(display);
                sink.BlackPoint = 0.2;
                sink.WhitePoint = 0.6;
                var frame = TestFrames.Make(4, 1, ColourSpaceId.Mono, 1, 8, Samples);
                sink.DisplayFrame(FrameReference.Attach(frame));
                // WhenAny returns whichever task finishes first. Assert.Same fails if the 5-second
                // delay wins, meaning no bitmap was shown in time.
                Assert.Same(display.Shown.Task, await Task.WhenAny(display.Shown.Task, Task.Delay(5000)));
                Assert.Equal(new byte[] { 0, 0, 255, 255 }, Row(await display.Shown.Task));
                IPixelValueProvider pixels = sink;
                // The reported value comes from the raw frame, not the stretched bitmap: sample
                // 153 at x 2 reads as 153 although it was drawn as 255.
                Assert.Contains("LUM: 153", pixels.GetPixelValue(2, 0).ToString());
                // x 4 is one past the 4-pixel row, so no value is given.
                Assert.Null(pixels.GetPixelValue(4, 0));
            }
        }

        [Fact]
        public async Task DisplayFrameSinkShowsLaterFramesAfterTheDisplayFailedOnce()
        {
            // The first DisplayBitmap call throws. The test passes only if the sink keeps showing
            // frames after that failure.
            var display = new BitmapDisplay { Failures = 1 };
            using (var sink = new DisplayFrameSink())
            {
                sink.AttachToUI(display);
                var until = DateTime.UtcNow.AddSeconds(5);
                // Sends a new frame every 50 ms for up to 5 seconds and stops once one has been
                // shown.
                while (!display.Shown.Task.IsCompleted && DateTime.UtcNow < until)
                {
                    sink.DisplayFrame(FrameReference.Attach(TestFrames.Make(4, 1, ColourSpaceId.Mono, 1, 8, Samples)));
                    await Task.Delay(50);
                }
                Assert.True(display.Shown.Task.IsCompleted);
            }
        }
    }
}
