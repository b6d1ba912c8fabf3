/*
 * Adapts one MemoryMappedFileHeap to IMemoryMappedAllocator and tags each buffer Pooled or
 * Unpooled according to the heap type fixed at construction; that tag also decides whether a full
 * heap returns null (Pooled) or throws OutOfMemoryException.
 */
using System;
using JetBrains.Annotations;

namespace RenreVia.Base.Memory
{
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	internal class MemoryMappedFileHeapAllocator : IMemoryMappedAllocator
	{
		private readonly BufferAllocationType _heapType;
		private readonly MemoryMappedFileHeap _mmf;

		public MemoryMappedFileHeapAllocator(long size, BufferAllocationType heapType)
		{
			_heapType = heapType;
			_mmf = new MemoryMappedFileHeap(size);
		}

		public IMemoryBuffer Allocate(uint size)
		{
			return _mmf.Allocate(size, _heapType == BufferAllocationType.Pooled ? BufferCategory.Pooled : BufferCategory.Unpooled);
		}

		public void DumpStatus()
		{
			_mmf.DumpStatus();
		}

		public void Dispose()
		{
			_mmf.Dispose();
		}
	}
}
