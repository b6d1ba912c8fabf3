/*
 * Disposable allocator that can also dump its status.
 */
namespace RenreVia.Base.Memory
{
    internal interface IMemoryMappedAllocator : IAllocator, System.IDisposable
    {
        void DumpStatus();
    }
}
