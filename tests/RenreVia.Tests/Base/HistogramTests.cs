using RenreVia.Base;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class HistogramTests
    {
        /// <summary>
        /// Samples 10, 10, 20, 30 (a 12-bit frame in 16-bit storage holds them 16 times larger):
        /// one brightness channel binned at the effective depth.
        /// </summary>
        [Theory]
        [InlineData(8, 8, 1)]
        [InlineData(16, 12, 16)]
        public void AMonoFrameIsCountedAtItsEffectiveDepth(int bitDepth, int effectiveBitDepth, int scale)
        {
            var samples = new[] { 10, 10, 20, 30 };
            var pixels = bitDepth == 8 ? (System.Array)System.Array.ConvertAll(samples, v => (byte)v) : System.Array.ConvertAll(samples, v => (ushort)(v * scale));
            var frame = TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, bitDepth, pixels, effectiveBitDepth);
            var histogram = new HistogramCalculator().CalculateTrue(frame);

            Assert.Single(histogram.Values);
            Assert.Equal(1 << effectiveBitDepth, histogram.Values[0].Length);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { histogram.Values[0][10], histogram.Values[0][20], histogram.Values[0][30] });
            Assert.Equal(17.5, histogram.GetStats().Mean, 3);
            Assert.True(double.IsNaN(new HistogramData(new[] { new int[1 << effectiveBitDepth] }).GetStats().Mean)); // nothing counted
        }

        /// <summary>
        /// An RGB pixel (B 50, G 100, R 200) and a debayered RGGB cell of the same colours fill the
        /// red, green and blue channels.
        /// </summary>
        [Theory]
        [InlineData(ColourSpaceId.RGB, 3, new byte[] { 50, 100, 200, 50, 100, 200 }, 2, 1)]
        [InlineData(ColourSpaceId.Bayer_RGGB, 1, new byte[] { 200, 100, 100, 50 }, 2, 2)]
        public void AColourFrameFillsEachChannel(ColourSpaceId colourSpace, int planes, byte[] pixels, int width, int height)
        {
            var frame = TestFrames.Make(width, height, colourSpace, planes, 8, pixels);
            frame.SetDebayer(true);
            var values = new HistogramCalculator().CalculateTrue(frame).Values;

            Assert.Equal(4, values.Length);
            Assert.True(values[1][200] > 0 && values[2][100] > 0 && values[3][50] > 0);
            Assert.Equal(values[1][200] + values[2][100] + values[3][50], pixels.Length);
        }
    }
}
