// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the version constant passed to MFStartup.

namespace MediaFoundation
{
    public static class MFConstants
    {
        public const int MF_VERSION = 0x00020070;
    }
}
