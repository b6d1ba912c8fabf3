// Stands in for TIS.Imaging.DeBayerStartPatterns: the colour of a raw frame's first pixels.
namespace TIS.Imaging
{
    public enum DeBayerStartPatterns
    {
        BayerBGGR,
        BayerGBRG,
        BayerRGGB,
        BayerGRBG,
    }
}
