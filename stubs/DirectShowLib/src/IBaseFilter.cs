// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a filter.
using System;
using System.Drawing;

namespace DirectShowLib
{
    // Windows' interface id, by which FindInterface and BindToObject look the interface up.
    [System.Runtime.InteropServices.Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins ppEnum);
    }
}
