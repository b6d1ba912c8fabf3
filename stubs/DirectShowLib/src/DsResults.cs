// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the success code constant.

namespace DirectShowLib
{
    public static class DsResults
    {
        public const int S_Ok = 0;
    }
}
