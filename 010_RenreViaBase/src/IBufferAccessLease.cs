/*
 * Gives a raw buffer pointer through a disposable object, which callers dispose when finished.
 */
using System;

namespace RenreVia.Base
{
    public interface IBufferAccessLease : IDisposable
    {
        IntPtr Buffer { get; }
    }
}
