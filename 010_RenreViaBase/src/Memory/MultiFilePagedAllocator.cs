using System;
using System.Collections.Generic;

namespace RenreVia.Base.Memory
{
	/// <summary>
	/// Split lots of heaps over multiple files to allow for > 4Gb memory maps
	/// since x86 doesnt support that in 1 go
	/// </summary>
	public sealed class MultiFilePagedAllocator : IMemoryMappedAllocator
	{
		private readonly BufferAllocationType _heapType;
		private readonly List<MemoryMappedFileHeapAllocator> _files = new List<MemoryMappedFileHeapAllocator>();
		private int _current;

		/// <summary>
		/// The default chunk is 3 GiB per file. For example, a size of 7 GiB gives two 3 GiB files
		/// plus one 1 GiB file.
		/// </summary>
		public MultiFilePagedAllocator(long size, BufferAllocationType heapType, uint chunkSize = 3*1024u*1024u*1024u)
		{
			try
			{
				_heapType = heapType;
				var numChunks = size / chunkSize;
				var remaining = size % chunkSize;

				for (var i = 0; i < numChunks; i++)
				{
					_files.Add(new MemoryMappedFileHeapAllocator(chunkSize, heapType));
				}

				if (remaining > 0)
				{
					_files.Add(new MemoryMappedFileHeapAllocator(remaining, heapType));
				}
			}
			catch(Exception)
			{
				// Dispose the files already created so that a failing constructor leaves no
				// mappings open.
				foreach (var file in _files)
				{
					file.Dispose();
				}

				throw;
			}
		}

		public IMemoryBuffer Allocate(uint size)
		{
			try
			{
				// Try the current file first. A null result or an out-of-memory exception falls
				// through to the other files, unless there is only one file, in which case the
				// exception is rethrown.
				var result = _files[_current].Allocate(size);
				if (result != null)
				{
					return result;
				}
			}
			catch (OutOfMemoryException)
			{
				// if there's only one heap there is nothing else to try
				if (_files.Count == 1)
				{
					throw;
				}
			}

			return TryAllocateFromOtherFiles(size);
		}

		private IMemoryBuffer TryAllocateFromOtherFiles(uint size)
		{
			// Start at 1 so that the current file, which was already tried, is skipped. The index
			// wraps around the list.
			for (var i = 1; i < _files.Count; i++)
			{
				var fileIndex = (_current + i) % _files.Count;
				try
				{
					var result = _files[fileIndex].Allocate(size);
					if (result != null)
					{
						// Remember the file that succeeded so later allocations start there.
						_current = fileIndex;
						return result;
					}

					if (i == _files.Count - 1)
					{
						return null;
					}
				}
				catch (OutOfMemoryException)
				{
					// if it's going to fail, fail on the last heap
					if (i == _files.Count - 1)
					{
						throw;
					}
				}
			}

			// Reached only with a single file whose allocation returned null. Pooled passes the
			// null on, and every other type throws.
			if (_heapType == BufferAllocationType.Pooled)
			{
				return null;
			}

			throw new OutOfMemoryException();
		}

		public void Dispose()
		{
			foreach (var f in _files)
			{
				f.Dispose();
			}
		}

		public void DumpStatus()
		{
			foreach(var f in _files)
			{
				f.DumpStatus();
			}
		}
	}
}
