// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the compression asked for (Deflate, fastest level).

namespace Adv
{
    public enum PreferredCompression
    {
        PreferSpeedCompression
    }
}
