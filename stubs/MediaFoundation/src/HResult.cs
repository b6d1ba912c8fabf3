// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the result codes.

namespace MediaFoundation
{
    public enum HResult
    {
        S_OK = 0,
        E_NOTIMPL = unchecked((int)0x80004001),
        E_POINTER = unchecked((int)0x80004003),
        E_INVALIDARG = unchecked((int)0x80070057)
    }
}
