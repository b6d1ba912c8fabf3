// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the extended graph builder.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IFilterGraph2 : IGraphBuilder
    {
    }
}
