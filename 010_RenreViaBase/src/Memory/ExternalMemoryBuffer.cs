using System;
namespace RenreVia.Base.Memory
{
    /// <summary>
    /// A buffer allocated externally to the interface, but contained in a RenreVia.MemoryBuffer
    /// so it benefits from all the buffer handling code
    /// </summary>
    public sealed class ExternalMemoryBuffer : LockableMemoryBuffer
    {
        /// <summary>
        /// The pointer and size are stored exactly as given. The memory belongs to the caller, and
        /// the category is External.
        /// </summary>
        public ExternalMemoryBuffer(IntPtr buffer, uint bufferSize)
            :base(bufferSize, BufferCategory.External)
        {
            Buffer = buffer;
        }

        public override IntPtr Buffer { get; }
    }
}
