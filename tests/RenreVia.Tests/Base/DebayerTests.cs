/*
 * Runs the 8-bit RGB debayer over a 4x4 mosaic in each of the four Bayer orders, and checks that
 * both C# debayers reject a target whose pixels are not four bytes wide.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    public class DebayerTests
    {
        /// <summary>
        /// A 4x4 mosaic with red sites 200, green 100 and blue 50 debayers to that colour everywhere.
        /// </summary>
        [Theory]
        [InlineData(ColourSpaceId.Bayer_RGGB, "RGGB")]
        [InlineData(ColourSpaceId.Bayer_GRBG, "GRBG")]
        [InlineData(ColourSpaceId.Bayer_GBRG, "GBRG")]
        [InlineData(ColourSpaceId.Bayer_BGGR, "BGGR")]
        public void EachPatternGivesTheColourOfItsSites(ColourSpaceId pattern, string sites)
        {
            var raw = new byte[16];
            for (var y = 0; y < 4; y++)
                for (var x = 0; x < 4; x++)
                {
                    // sites lists the 2x2 cell in reading order, so (y%2)*2 + x%2 picks the
                    // letter; for GRBG at x=1, y=0 the index is 1, giving 'R', so raw[1] gets 200.
                    var site = sites[(y % 2) * 2 + x % 2];
                    raw[y * 4 + x] = (byte)(site == 'R' ? 200 : site == 'G' ? 100 : 50);
                }
            var source = TestFrames.Make(4, 4, pattern, 1, 8, raw);
            var target = TestFrames.Make(4, 4, ColourSpaceId.RGB, 4, 8);
            new RGBDeBayer8(source, new FrameDebayerTarget(target)).Execute();

            var rgb = target.ToBytes();
            // Target pixels are 4 bytes with blue first, so bytes 0 to 2 of each must read 50,
            // 100, 200; the fourth byte is not checked.
            for (var p = 0; p < 16; p++)
                Assert.Equal(new byte[] { 50, 100, 200 }, new[] { rgb[p * 4], rgb[p * 4 + 1], rgb[p * 4 + 2] });
        }

        /// <summary>
        /// The C# debayers write 4-byte pixels, so a 24bpp target, which the base accepts, is refused.
        /// </summary>
        [Fact]
        public void TheCSharpDebayersRefuseATargetWithoutFourBytesAPixel()
        {
            var target = new FrameDebayerTarget(TestFrames.Make(4, 4, ColourSpaceId.RGB, 3, 8));
            // The same target is passed to both constructors, and each must throw on construction,
            // before Execute is ever reached.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => new RGBDeBayer16(TestFrames.Make(4, 4, ColourSpaceId.Bayer_RGGB, 1, 16), target));
            Assert.Throws<System.ArgumentOutOfRangeException>(() => new RGBDeBayer8(TestFrames.Make(4, 4, ColourSpaceId.Bayer_RGGB, 1, 8), target));
        }
    }
}
