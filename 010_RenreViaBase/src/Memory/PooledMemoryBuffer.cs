/*
 * Wraps a block of unmanaged memory as a lockable buffer that hands the memory back through the
 * supplied free function when Release is called; reading Buffer after disposal throws
 * ObjectDisposedException.
 */
using System;

namespace RenreVia.Base.Memory
{
	/// <summary>
	/// not Really pooled any more...
	/// </summary>
	public sealed class PooledMemoryBuffer : LockableMemoryBuffer
	{
		private IntPtr _buffer;
		private Action<IntPtr, uint> _freeFunc;

		internal PooledMemoryBuffer(IntPtr membuffer, uint bufferSize, Action<IntPtr, uint> freeFunc)
		: base(bufferSize, BufferCategory.Pooled)
		{
			if (membuffer == IntPtr.Zero)
			{
				throw new ArgumentNullException(nameof(membuffer), @"Null memory buffer passed to buffer lease");
			}
			_buffer = membuffer;
			_freeFunc = freeFunc;
		}

		public override IntPtr Buffer
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException("Use after free on buffer lease");
				}
				return _buffer;
			}
		}

		public void Release()
		{
			_freeFunc?.Invoke(_buffer, BufferSize);
		}

		/// <summary>Moves the underlying memory into a new buffer, leaving this one empty</summary>
		public IMemoryBuffer Rebuild()
		{
			// The new buffer takes over the pointer and the free function, so Release on this
			// buffer then does nothing. A second Rebuild throws ArgumentNullException, because the
			// pointer is by then zero.
			var result = new PooledMemoryBuffer(_buffer, BufferSize, _freeFunc);
			_buffer = IntPtr.Zero;
			_freeFunc = null;
			return result;
		}
	}
}
