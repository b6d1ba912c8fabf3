/*
 * Named stages of alignment progress, from None through Adjusting.
 */
namespace RenreVia.ImageProcessing
{
    public enum AlignState
    {
        None,
        FirstSolved,
        SecondSolved,
        Calculated,
        Adjusting
    }
}
