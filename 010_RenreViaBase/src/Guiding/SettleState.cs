/*
 * Settle phases reported by a guiding implementation; Unknown is the zero default.
 */
namespace RenreVia.Base.Guiding
{
    public enum SettleState
    {
        Unknown,
        Dithering,
        Settling,
        Settled
    }
}
