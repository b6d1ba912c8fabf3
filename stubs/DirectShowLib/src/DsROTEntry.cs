// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: registering a graph in the running object table (none here).

using System;

namespace DirectShowLib
{
    /// <summary>The running object table is a Windows service: the entry registers nothing.</summary>
    public class DsROTEntry : IDisposable
    {
        public DsROTEntry(IFilterGraph graph)
        {
        }

        public void Dispose()
        {
        }
    }
}
