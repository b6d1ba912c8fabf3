// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the pin property set that tells a pin's category (internal).

using System;

namespace DirectShowLib
{
    internal interface IPinCategory
    {
        Guid Category { get; }
    }
}
