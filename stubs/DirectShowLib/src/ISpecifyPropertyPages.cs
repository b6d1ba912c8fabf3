// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: an object's property pages.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }
}
