/*
 * Treats one memory-mapped file as a heap carved into whole pages. Allocate takes each buffer from
 * the front of the smallest free block that fits. When that buffer is disposed, its Disposing
 * event returns the range to a free list sorted by offset, where it is merged with any blocks it
 * touches. All access to the free list is serialised on _lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Memory
{
	public sealed class MemoryMappedFileHeap : IDisposable
	{
		private class FreeBlock
		{
			public FreeBlock(long offset, long size)
			{
				Offset = offset;
				Size = size;
			}

			public long Offset { get; private set; }
			public long Size { get; private set; }

			/// <summary>
			/// Carves size bytes off the front of the block and returns where they start; e.g. a
			/// block at 0 of 16384 bytes asked for 8192 returns 0 and becomes a block at 8192 of
			/// 8192 bytes.
			/// </summary>
			public long Take(long size)
			{
				if (size > Size)
				{
					throw new InvalidOperationException("Allocation too big for block");
				}

				var result = Offset;
				Offset += size;
				Size -= size;
				return result;
			}

			private bool ContiguousWith(FreeBlock other)
			{
				return Offset + Size == other.Offset || other.Offset + other.Size == Offset;
			}

			/// <summary>
			/// Joins two touching blocks into whichever one starts first and leaves the other with
			/// Size 0; returns false if they do not touch.
			/// </summary>
			public bool Merge(FreeBlock other)
			{
				if (!ContiguousWith(other))
				{
					return false;
				}

				if (other.Offset >= Offset)
				{
					return MergeWithFollowing(other);
				}

				return other.MergeWithFollowing(this);
			}

			private bool MergeWithFollowing(FreeBlock other)
			{
				if (Offset + Size != other.Offset)
				{
					throw new InvalidOperationException(@"Attempting to merge non-contiguous blocks");
				}

				Size += other.Size;
				other.Size = 0;
				return true;
			}

			public bool Overlaps(FreeBlock other)
			{
				if (Offset + Size <= other.Offset)
				{
					return false;
				}

				if (Offset >= other.Offset + other.Size)
				{
					return false;
				}

				return true;
			}
		}

		private static readonly int _systemPageSize = Environment.SystemPageSize;

		private readonly long _size;

		private readonly MemoryMappedFile _memoryMappedFile;
		private readonly object _lock = new object();
		private readonly List<FreeBlock> _freeBlocks = new List<FreeBlock>();

		public MemoryMappedFileHeap(long size)
		{
			_size = size;
			// Each heap gets a fresh GUID as its map name, so separate heaps get separate
			// mappings.
			_memoryMappedFile = MemoryMappedFile.CreateNew(Guid.NewGuid().ToString(), size, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, new MemoryMappedFileSecurity(), HandleInheritability.None);
			_freeBlocks.Add(new FreeBlock(0, size));
		}

		public long FreeSpace
		{
			get
			{
				lock (_lock)
				{
					return _freeBlocks.Sum(x => x.Size);
				}
			}
		}

		public IMemoryBuffer Allocate(uint desiredSize, BufferCategory bufferCategory = BufferCategory.Unpooled)
		{
			lock (_lock)
			{
				var pages = _systemPageSize;

				// Round up the size to be a integer multiple of the page size
				var size = (uint)((desiredSize + pages - 1) / pages * pages);
				// With a 4096-byte page, a request of 5000 becomes (5000+4095)/4096*4096 = 8192;
				// the size < desiredSize test catches a rounded value that wrapped when it was
				// cast back to uint.
				if (size < desiredSize || size % pages != 0)
				{
					throw new InvalidOperationException(@"allocated size must be a multiple of the page size and at least as big as the requested size.");
				}

				// find a free block which is >= the required size and retrieve the smallest of these

				var result = _freeBlocks.Where(x => x.Size >= size).OrderBy(x => x.Size).FirstOrDefault();
				if (result == null)
				{
					// Pooled requests get null rather than an exception, which
					// MultiFilePagedAllocator takes as a cue to try its other files.
					if (bufferCategory != BufferCategory.Pooled)
					{
						throw new OutOfMemoryException($"No memory available to allocate {size} bytes");
					}

					return null;
				}

				// Every block starts on a page boundary and every take is a whole number of pages,
				// so what is left of the block stays page-aligned.
				var offset = result.Take(size);
				if (offset % pages != 0)
				{
					throw new InvalidOperationException(@"Offset must be a multiple of the page size");
				}
			
				var buff = new MemoryMappedFileBuffer(_memoryMappedFile, offset, size, bufferCategory);
				buff.Disposing += Result_Disposing;
				return buff;
			}
		}

		private void Result_Disposing(object sender, EventArgs e)
		{
			var buff = (MemoryMappedFileBuffer) sender;
			OnDisposed(buff.Offset, buff.BufferSize);
		}

		/// <summary>
		/// Finds the first block that starts after the released range. It then either folds the
		/// range into the block before it or inserts the range at that position, and in both cases
		/// tries to merge the result with the block that follows.
		/// </summary>
		private void OnDisposed(long offset, long size)
		{
			if (size == 0)
			{
				return;
			}

			lock (_lock)
			{
				var fb = new FreeBlock(offset, size);
				for (var i = 0; i < _freeBlocks.Count; i++)
				{
					// free blocks are stored in a list sorted by offset so we insert it and try to merge it with the nearby blocks
					// piece of cake

					if (_freeBlocks[i].Offset > fb.Offset)
					{
						// A range that touches the preceding block is absorbed into it and never
						// inserted; that block then tries to swallow the next block, which is
						// removed once it is empty.
						if (i > 0 && _freeBlocks[i - 1].Merge(fb))
						{
							if(i < _freeBlocks.Count && _freeBlocks[i-1].Merge(_freeBlocks[i]))
							{
								_freeBlocks.RemoveAt(i);
								break;
							}
						}
						else
						{
							// Freeing 0..8192 ahead of a block at 8192 inserts the range and then
							// absorbs that block, leaving one block at 0 whose size is the sum of
							// both.
							_freeBlocks.Insert(i, fb);
							if (i < _freeBlocks.Count - 1 && _freeBlocks[i].Merge(_freeBlocks[i + 1]))
							{
								_freeBlocks.RemoveAt(i + 1);
								break;
							}
						}
						break;
					}
				}
			}
		}

		public void Dispose()
		{
			_memoryMappedFile?.Dispose();
		}

		public void DumpStatus()
		{
			Logger.Info($"Total Size: {_size / 1024 / 1024}Mb");
			lock (_lock)
			{
				if (_freeBlocks.Any())
				{
					var totalFree = _freeBlocks.Sum(x => x.Size);
					var largestFree = _freeBlocks.Max(x => x.Size);
					Logger.Info($"Total Free Space: {totalFree / 1024 / 1024}Mb ");
					Logger.Info($"Total Allocated Space: {(_size - totalFree) / 1024 / 1024}Mb ");
					Logger.Info($"Largest Free Block: {largestFree / 1024 / 1024}Mb ");
				}
				else
				{
					Logger.Info("Completely full!!!");
				}
			}
		}
	}
}
