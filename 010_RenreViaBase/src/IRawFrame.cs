/*
 * A disposable frame holding an unmanaged buffer address, its byte count and descriptive metadata.
 */
using System;

namespace RenreVia.Base
{
    public interface IRawFrame : IDisposable
    {

        IntPtr Buffer { get; }

        int BuffSize { get; }

        RawFrameInfo Info { get; }
    }
}
