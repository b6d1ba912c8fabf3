using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace RenreVia.Base.Memory
{
	/// <summary>
	/// The lock count is a reference count. BringIntoMemory runs when it goes from 0 to 1, and
	/// DropFromMemory runs when it goes from 1 to 0.
	/// </summary>
	public abstract class LockableMemoryBuffer : IMemoryBuffer
	{
		/// <summary>
		/// Raised when the buffer is disposed - ensure anything that needs to is deregistered
		/// The buffer release function is NOT called until after this event has completed
		/// </summary>
		public event EventHandler<EventArgs> Disposing;
		private readonly object _lock = new object();
		private int _lockCount;
		protected bool _disposed;
		public abstract IntPtr Buffer { get; }
		public BufferCategory Category { get; }
		public uint BufferSize { get; }

		protected LockableMemoryBuffer(uint bufferSize, BufferCategory category)
		{
			Category = category;
			BufferSize = bufferSize;
			// Registered here and unregistered once in Dispose, so the monitor's totals balance
			// only when every buffer is disposed or finalized.
			BufferMonitor.Register(Category, BufferSize);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			// Set before Disposing is raised, so a handler that calls Dispose again returns at
			// once.
			_disposed = true;
			BufferMonitor.UnRegister(Category, BufferSize);
			Disposing?.Invoke(this, null);

			// ReSharper disable once InvertIf - we cant throw an exception because it might be from a finalizer and thrown by the finalizer thread
			// which means we'd crash the process!
			if (disposing && _lockCount > 0)
			{
				throw new InvalidOperationException($"Disposing of locked buffer of size {BufferSize}, category={Category}, lockcount={_lockCount}");
			}
		}

		/// <inheritdoc />
		public IBufferAccessLease GetAccessLease(bool trackLocksUnlocks = false)
		{
			return new BufferAccessLease(this, trackLocksUnlocks);
		}

		/// <inheritdoc />
		public void Lock(bool trackLockUnlock)
		{
			lock (_lock)
			{
				// Only the first lock brings the memory in. If that fails, the count is restored
				// so a later Lock tries again.
				if (Interlocked.Increment(ref _lockCount) == 1)
				{
					try
					{
						BringIntoMemory();
					}
					catch (Exception)
					{
						Interlocked.Decrement(ref _lockCount);
						throw;
					}
				}

				if (Buffer == IntPtr.Zero)
				{
					throw new InvalidOperationException(@"Failed to correctly bring the buffer into memory");
				}

				if (trackLockUnlock)
				{
					BufferMonitor.RegisterLock(this, Buffer, new StackTrace());
				}
			}
		}

		/// <inheritdoc />
		public bool LockIfCountZero()
		{
			// On true the caller still holds _lock and must call ReleaseLock. On false nothing is
			// held.
			if (!Monitor.TryEnter(_lock))
			{
				return false;
			}

			if (_lockCount == 0)
			{
				return true;
			}
			Monitor.Exit(_lock);
			return false;
		}

		/// <inheritdoc />
		public void ReleaseLock()
		{
			// Valid only on the thread that got true from LockIfCountZero.
			Monitor.Exit(_lock);
		}

		protected virtual void BringIntoMemory()
		{
		}

		/// <inheritdoc />
		public void Unlock(bool trackLockUnlock)
		{
			lock (_lock)
			{
				// Decrement lock counter.  Is it zero?
				var res = Interlocked.Decrement(ref _lockCount);
				// The last unlock drops the memory. A negative count means more unlocks than
				// locks, and the count stays negative when this throws.
				if (res == 0)
				{
					DropFromMemory();
				}
				else if (res < 0)
				{
					throw new InvalidOperationException(@"Ref count has dropped to a negative number - reference mismatch!");
				}

				if (trackLockUnlock)
				{
					BufferMonitor.RegisterUnLock(this, new StackTrace(), res == 0);
				}
			}
		}

		protected virtual void DropFromMemory()
		{

		}

		~LockableMemoryBuffer()
		{
			Dispose(false);
		}
	}
}
