using System;
namespace RenreVia.Base.Memory
{
    /// <summary>
    /// Represents a buffer of native memory - one that is local to the
    /// current process, mapped to another process, or allocated to the GPU.
    /// </summary>
    public interface IMemoryBuffer : IDisposable
    {
        /// <summary>
        /// trackLocksUnlocks defaults to false, and access to the memory goes through the returned
        /// lease.
        /// </summary>
        IBufferAccessLease GetAccessLease(bool trackLocksUnlocks = false);
        /// <summary>
        /// Disposing is an event on the buffer, separate from the Dispose method.
        /// </summary>
        event EventHandler<EventArgs> Disposing;
        uint BufferSize { get; }
        BufferCategory Category { get; }
    }

}
