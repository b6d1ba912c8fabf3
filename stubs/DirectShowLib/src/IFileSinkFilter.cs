// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a file writer filter.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IFileSinkFilter
    {
    }
}
