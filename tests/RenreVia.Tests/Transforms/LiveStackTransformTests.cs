/*
 * Runs three 2×2 mono frames through LiveStackTransform as an IFrameProcessor, with alignment off,
 * and checks the last output against the per-pixel mean. For example, pixel 0 gives
 * (10+20+60)/3=30 and pixel 1 gives (5+10+30)/3=15. The 0 and 255 pixels stay constant.
 * ProcessFrame returns a separate frame, which is read with ToBytes and released before the input
 * memory is freed.
 */
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.FrameTransforms.LiveStacking;
using Xunit;

namespace RenreVia.Tests.Transforms
{
    /// <summary>
    /// Live stacking runs as the camera's frame processor: each frame goes in, the stack's mean
    /// comes out.
    /// </summary>
    public class LiveStackTransformTests
    {
        [Fact]
        public void ShowsTheMeanOfTheFramesStackedSoFar()
        {
            IFrameProcessor processor = new LiveStackTransform(null);
            ((LiveStackTransform)processor).Parameters.Align = false;
            byte[] shown = null;
            foreach (var level in new byte[] { 10, 20, 60 })
            {
                var pixels = new[] { level, (byte)(level / 2), (byte)0, (byte)255 };
                var mem = Marshal.AllocHGlobal(pixels.Length);
                Marshal.Copy(pixels, 0, mem, pixels.Length);
                var frame = new BufferFrame(new FrameInfo(2, 2, ColourSpaceId.Mono, 1, 8, 1, 8, false, "test", "Mono"), mem, (uint)pixels.Length);
                var stack = processor.ProcessFrame(frame);
                shown = stack.ToBytes();
                stack.Release();
                Marshal.FreeHGlobal(mem);
            }
            Assert.Equal(new byte[] { 30, 15, 0, 255 }, shown);
            // The stacked-frame count matches the number of frames fed.
            Assert.Equal(3, ((LiveStackTransform)processor).StackedFrames);
        }
    }
}
