// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the colour layouts of the recorded pixels.

namespace Adv
{
    public enum BayerPattern
    {
        BayerPatternMono,
        BayerPatternRGGB,
        BayerPatternGRBG,
        BayerPatternGBRG,
        BayerPatternBGGR,
        All
    }
}
