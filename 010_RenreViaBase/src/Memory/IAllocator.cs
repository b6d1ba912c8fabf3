/*
 * Internal allocator returning a memory buffer of the given size.
 */
namespace RenreVia.Base.Memory
{
    internal interface IAllocator
    {
        IMemoryBuffer Allocate(uint size);
    }
}
