// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the HRESULT codes the stand-in answers with (internal).

namespace DirectShowLib
{
    internal static class HR
    {
        public const int S_OK = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
        public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
    }
}
