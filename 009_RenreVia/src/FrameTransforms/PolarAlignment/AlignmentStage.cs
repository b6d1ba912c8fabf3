/*
 * Stages of polar alignment, with None as the enum's default value.
 */
namespace RenreVia.FrameTransforms.PolarAlignment
{
    internal enum AlignmentStage
    {
        None,
        First,
        Second,
        Adjust
    }
}
