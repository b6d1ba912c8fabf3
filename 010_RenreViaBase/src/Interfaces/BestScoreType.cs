/*
 * Which score counts as best: the largest, the smallest, or zero.
 */
namespace RenreVia.Base.Interfaces
{
    public enum BestScoreType
    {
        Maximum,
        Minimum,
        Zero
    }
}
