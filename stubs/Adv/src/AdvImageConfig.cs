// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the frame size, bit depth and colour layout.

namespace Adv
{
    public class AdvImageConfig
    {
        internal ushort Width { get; private set; }
        internal ushort Height { get; private set; }
        internal byte BitDepth { get; private set; }
        internal BayerPattern BayerPattern { get; private set; } = BayerPattern.BayerPatternMono;

        public void SetImageParameters(ushort width, ushort height, byte dataBitDepth)
        {
            Width = width;
            Height = height;
            BitDepth = dataBitDepth;
        }

        public void SetBayerPattern(BayerPattern pattern)
        {
            BayerPattern = pattern;
        }
    }
}
