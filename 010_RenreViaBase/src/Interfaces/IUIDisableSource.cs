/*
 * Disables the UI until the returned IDisposable is disposed, suited to using blocks.
 */
using System;

namespace RenreVia.Base.Interfaces
{
    public interface IUIDisableSource
    {
        IDisposable DisableUIUntilDisposed();
    }
}
