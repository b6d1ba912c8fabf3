// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the run state of a filter graph.

namespace DirectShowLib
{
    public enum FilterState
    {
        Stopped,
        Paused,
        Running
    }
}
