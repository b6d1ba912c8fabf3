/*
 * Hemisphere choice for polar alignment; Northern is the enum's default value.
 */
namespace RenreVia.FrameTransforms.PolarAlignment
{
    internal enum Hemisphere
    {
        Northern,
        Southern
    }
}
