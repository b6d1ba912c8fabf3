// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the OLE automation boolean.

namespace DirectShowLib
{
    public enum OABool
    {
        False = 0,
        True = -1
    }
}
