using System;
using System.Threading;
using JetBrains.Annotations;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Memory
{
	/// <summary>
	/// Limited Allocator that inherits from VirtualAllocAllocator and does not allow more than a specified amount of memory
	/// to be allocated
	/// </summary>
	[UsedImplicitly]
	public class LimitedVirtualAllocAllocator : VirtualAllocAllocator
	{
		private readonly long _maxSize;
		private long _currentSize;

		public LimitedVirtualAllocAllocator(BufferAllocationType type, long maxSize) : base(type)
		{
			_maxSize = maxSize;
		}

		protected override IntPtr AllocateMemory(BufferCategory category, uint size, bool dumpOnFail = true)
		{
			// This isnt like a "real" atomic operation because we have two separate concurrent accesses here, however
			// since the only place that releases the memory (as InterLocked.Add(-size)) is called from the base.Free method
			// This can only ever cause us to fail to allocate when we might be able to fit 1 extra buffer in rather than the reverse
			// So not the end of the world
			// Not worth taking a lock on this most likely very uncontended operation
			var curSize = _currentSize;
			// The sum is computed as long, so it cannot overflow. For example, with a 4 GiB max
			// and 3.9 GiB in use, a 200 MiB request is refused.
			if (size + curSize > _maxSize)
			{
				Logger.Warn($@"Existing memory load of {curSize}, request for {size}, total exceeds max of {_maxSize}");
				if (dumpOnFail)
				{
					MemoryDiagnostics.Dump(category, $@"Failed to allocate a buffer of {size} bytes");
				}
				
				throw new OutOfMemoryException($@"Existing memory usage of {curSize} in category {category}, request for {size}, total exceeds max of {_maxSize}");
			}
		
			var result = base.AllocateMemory(category, size, dumpOnFail);
			// Counted only after the base allocation succeeds, so a failed VirtualAlloc leaves the
			// total unchanged.
			Interlocked.Add(ref _currentSize, size);
			return result;
		}

		protected override void Free(IntPtr buffer, uint size)
		{
			// Negating a uint yields a long, so this subtracts the full size without wrapping.
			Interlocked.Add(ref _currentSize, -size);
			base.Free(buffer, size);
		}

		/// <summary>
		/// Shows GiB to one decimal place, for example "1.5/4.0Gb".
		/// </summary>
		public string Status => $"{_currentSize / 1024.0 / 1024 / 1024:F1}/{_maxSize / 1024.0 / 1024 / 1024:F1}Gb";
	}
}
