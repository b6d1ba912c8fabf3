using System.Reflection;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.FrameTransforms.PolarAlignment;
using Xunit;

namespace RenreVia.Tests.Transforms
{
    /// <summary>
    /// Polar Align runs as the camera's frame processor; its settings are persisted, hence the
    /// registry collection.
    /// </summary>
    [Collection("Registry")]
    public class PolarAlignTransformTests
    {
        private static void Feed(IFrameProcessor processor)
        {
            // A dark mono frame with three faint stars: too few to solve.
            const int w = 64, h = 48;
            var pixels = new byte[w * h];
            pixels[10 * w + 10] = pixels[30 * w + 40] = pixels[20 * w + 55] = 180;
            var mem = Marshal.AllocHGlobal(pixels.Length);
            try
            {
                Marshal.Copy(pixels, 0, mem, pixels.Length);
                var frame = new BufferFrame(new FrameInfo(w, h, ColourSpaceId.Mono, 1, 8, 1, 8, false, "test", "Mono"), mem, (uint)pixels.Length);
                var shown = processor.ProcessFrame(frame);
                // Mono frames are shown in colour, so the markup can be drawn in colour.
                Assert.Equal(3, shown.Info.ColorPlanes);
                shown.Release();
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        [Fact]
        public void StartSendsEachFrameToTheFirstSolve()
        {
            var transform = new PolarAlignTransform();
            // The panel's view model is made by GetControl (WPF); here it is made over the same model.
            var model = (PolarAlignmentModel)typeof(PolarAlignTransform).GetField("_model", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transform);
            var viewModel = new PolarAlignViewModel(model);
            var processed = 0;
            model.FrameProcessed += (s, e) => processed++;

            Feed(transform);
            Assert.Equal(0, processed);
            Assert.Equal(new System.Drawing.Size(64, 48), model.FrameSize);
            Assert.Equal("Start", viewModel.NextText);

            viewModel.NextCommand.Execute(null);
            Assert.Equal(AlignmentStage.First, model.Stage);
            Feed(transform);
            Assert.Equal(1, processed);
            Assert.False(model.LatestFrameStatus);
            Assert.Equal("Not solved", viewModel.FrameStatus);
            Assert.Equal("Solving the first frame...", viewModel.Instructions);

            // Next waits for a solved first frame.
            viewModel.NextCommand.Execute(null);
            Assert.Equal(AlignmentStage.First, model.Stage);
        }
    }
}
