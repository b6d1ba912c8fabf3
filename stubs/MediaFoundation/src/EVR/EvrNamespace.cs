// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the namespace MediaFoundation.EVR (enhanced video renderer),
// which a caller imports but uses nothing from; this internal marker only makes the namespace exist.

namespace MediaFoundation.EVR
{
    internal static class EvrNamespace
    {
    }
}
