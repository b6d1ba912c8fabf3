/*
 * Hands out fixed-size native buffers from one static pool whose frame size is set by
 * SetBufferSize; a request for any other size gets a fresh unpooled buffer instead. The pool
 * allocates its buffers up front and GetFrame blocks until one is queued. Free puts the memory
 * back under a new lease, or frees it if the pool has been disposed. Changing the frame size
 * disposes the old pool, so its outstanding leases are freed to the allocator when they reach
 * Free. Every pooled allocation is counted in BufferMonitor.
 */
using System.Collections.Concurrent;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public sealed class BufferPool : System.IDisposable
    {
        private const int BufferPoolSizeTarget = 300 * (1024 * 1024); //300MB

        /// <summary>
        /// Before SetBufferSize has run, _currentFrameSize is 0, so any nonzero size is served
        /// unpooled.
        /// </summary>
        public static IBufferLease Get(uint frameSize)
        {
            if (frameSize != _currentFrameSize)
            {
                return new UnPooledBuffer(frameSize);
            }
            return _currentPool.GetFrame();
        }

        public static IBufferLease Get(int frameSize)
        {
            return Get((uint) frameSize);
        }
        
        /// <summary>
        /// Passing the current size does nothing, so the existing pool and its buffers stay in
        /// place.
        /// </summary>
        public static void SetBufferSize(uint frameSize)
        {
            if (frameSize != _currentFrameSize)
            {
                _currentPool?.Dispose();
                _currentPool = new BufferPool(frameSize);
                _currentFrameSize = frameSize;
            }
        }

        public static int BufferCount => _currentPool.AllocatedBuffers;

        public int AllocatedBuffers { get; set; }
        private static BufferPool _currentPool;
        private static uint _currentFrameSize;
        private readonly Utilities.ConcurrentQueue<BufferLease> _availBuffers = new Utilities.ConcurrentQueue<BufferLease>();
        private readonly ConcurrentDictionary<BufferLease, int> _inUseBuffers = new ConcurrentDictionary<BufferLease, int>();
        private readonly int _frameSize;
        private readonly object _disposeLock = new object();
        private bool _disposed;

        private BufferPool(uint frameSize)
        {
            _frameSize = (int) frameSize;
            AllocateBuffers();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability",
            "CA2000:Dispose objects before losing scope")]
        private void AllocateBuffers()
        {
            // The count aims at about 300MB and is then clamped to 3..50. 8MB frames give 37
            // buffers, 1MB frames give 300 (clamped to 50), and 200MB frames give 1 (raised to 3).
            var numberOfBuffers = BufferPoolSizeTarget / _frameSize;
            // But clamp it to be reasonable
            numberOfBuffers = System.Math.Max(System.Math.Min(50, numberOfBuffers), 3);
            try
            {
                for (int i = 0; i < numberOfBuffers; i++)
                {
                    _availBuffers.Enqueue(new BufferLease(Allocator.Allocate(_frameSize, true), this, (uint) _frameSize));
                    BufferMonitor.Register(BufferMonitor.BufferCategory.Pooled, (uint) _frameSize);
                }
            }
            catch (System.OutOfMemoryException)
            {
                // When memory runs out partway, the pool keeps the buffers it already has,
                // provided there are at least 4; with fewer, the exception is rethrown.
                if (_availBuffers.Count < 4)
                {
                    throw;
                }
            }

            // Records the number of buffers actually created, which can be below the target after
            // an out-of-memory stop.
            AllocatedBuffers = _availBuffers.Count;
        }

        public BufferLease GetFrame()
        {
            // Blocks until some lease is handed back through Free.
            var freeBuff = _availBuffers.WaitFor(int.MaxValue);
            // The dictionary is used as a set of leases in use; the stored value is always 0.
            _inUseBuffers.AddOrUpdate(freeBuff, lease => 0, (lease, i) => 0);
            return freeBuff;
        }

        public void Free(BufferLease bufferLease)
        {
            // Shares the lock with Dispose, so a returned buffer is either queued before the pool
            // is emptied or freed directly afterwards, never queued into a disposed queue.
            lock (_disposeLock)
            {
                if (_disposed)
                {
                    BufferMonitor.UnRegister(BufferMonitor.BufferCategory.Pooled, bufferLease.BufferSize);
                    Allocator.Free(bufferLease.Buffer);
                    return;
                }
                _inUseBuffers.TryRemove(bufferLease, out var dummy);
                // Queues a new lease that wraps the same memory rather than reusing the returned
                // lease object.
                _availBuffers.Enqueue(new BufferLease(bufferLease.Buffer, this, bufferLease.BufferSize));
            }
        }

        public void Dispose()
        {
            lock (_disposeLock)
            {
                _disposed = true;
                // Only buffers waiting in the queue are disposed here; leases still handed out are
                // freed later through the disposed branch of Free.
                while (_availBuffers.Count > 0)
                {
                    _availBuffers.Dequeue().Dispose();
                }

                _availBuffers.Dispose();
            }
        }
    }
}
