// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a filter's pin.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IPin
    {
        int ConnectedTo(out IPin ppPin);
        int QueryPinInfo(out PinInfo pInfo);
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }
}
