/*
 * FlatFrame is applied directly to frames built from the same pixels as the flat. Dividing out its
 * own unevenness must leave an 8-bit or 16-bit frame uniform at about the majority level, with the
 * FlatCorrected flag set. A frame whose size differs from the flat's is refused with
 * InvalidOperationException.
 */
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using Xunit;

namespace RenreVia.Tests.Base
{
    /// <summary>
    /// Flat correction behind the licence gate: FlatFrame called directly.
    /// </summary>
    public class FlatFrameTests
    {
        [Fact]
        public void An8BitFrameCorrectedByItsOwnFlatBecomesEven()
        {
            // One dark pixel among three bright ones. The accepted range, 199 to 202, sits at the
            // bright level 200 with room for rounding.
            var pixels = new byte[] { 100, 200, 200, 200 };
            var flat = new FlatFrame(TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 8, pixels));
            // The same array feeds both frames, so the correction works against exactly the flat's
            // pattern.
            var frame = TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 8, pixels);
            flat.ApplyTo(frame);
            var result = frame.ToBytes();
            Assert.All(result, v => Assert.Equal(result[0], v));
            Assert.InRange(result[0], 199, 202);
            Assert.True(frame.Flags.HasFlag(FrameFlags.FlatCorrected));
        }

        [Fact]
        public void A16BitFrameCorrectedByItsOwnFlatBecomesEven()
        {
            var pixels = new ushort[] { 1000, 2000, 2000, 2000 };
            var flat = new FlatFrame(TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 16, pixels));
            var frame = TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 16, pixels);
            flat.ApplyTo(frame);
            var result = frame.ToUshorts();
            Assert.All(result, v => Assert.Equal(result[0], v));
            Assert.InRange(result[0], 1990, 2010);
        }

        [Fact]
        public void AFrameOfAnotherSizeIsRefused()
        {
            var flat = new FlatFrame(TestFrames.Make(2, 2, ColourSpaceId.Mono, 1, 8, new byte[] { 1, 2, 3, 4 }));
            // A 2x1 frame against the 2x2 flat; its content does not matter, so no pixels are
            // passed.
            Assert.Throws<System.InvalidOperationException>(() => flat.ApplyTo(TestFrames.Make(2, 1, ColourSpaceId.Mono, 1, 8)));
        }
    }
}
