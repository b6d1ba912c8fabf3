// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: turning a failed HRESULT into an exception.

using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                throw new COMException("DirectShow call failed, HRESULT 0x" + hr.ToString("X8"), hr);
        }
    }
}
