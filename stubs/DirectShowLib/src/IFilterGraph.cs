// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a filter graph.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int RemoveFilter(IBaseFilter pFilter);
        int Disconnect(IPin ppin);
    }
}
