// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the direction of a pin.

namespace DirectShowLib
{
    public enum PinDirection
    {
        Input,
        Output
    }
}
