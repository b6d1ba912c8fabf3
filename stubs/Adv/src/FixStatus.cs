// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the GPS fix state of a frame.

namespace Adv
{
    public enum FixStatus
    {
        NoFix,
        UglyFix,
        GoodFix
    }
}
