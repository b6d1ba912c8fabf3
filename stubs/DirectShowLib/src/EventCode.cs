// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the filter graph event codes the callers send.

namespace DirectShowLib
{
    public enum EventCode
    {
        UserAbort = 0x02
    }
}
