/*
 * Reports whether frame filtering is active and raises an event when that changes.
 */
using System;

namespace RenreVia.Base.Interfaces
{
    public interface IFilterFrames
    {
        bool FilterActive { get; }
        event EventHandler<EventArgs> FilterActiveChanged;
    }
}
