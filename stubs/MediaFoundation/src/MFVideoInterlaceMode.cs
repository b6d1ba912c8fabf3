// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the interlace modes the callers name.

namespace MediaFoundation
{
    public enum MFVideoInterlaceMode
    {
        Progressive = 2
    }
}
