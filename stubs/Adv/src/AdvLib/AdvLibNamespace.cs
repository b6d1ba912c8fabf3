// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the namespace AdvLib (the native library's
// wrapper), which a caller imports but uses nothing from; this internal marker only makes it exist.

namespace AdvLib
{
    internal static class AdvLibNamespace
    {
    }
}
