// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the start-up options.

namespace MediaFoundation
{
    public enum MFStartup
    {
        Full = 0
    }
}
