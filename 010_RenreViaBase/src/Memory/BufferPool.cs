/*
 * Hands out frame buffers of one current size from a pre-allocated pool, and falls back to a fresh
 * unpooled allocation for any other size. SetBufferSize builds the static pool, which fills its
 * queue once. GetFrame takes a buffer from the queue. When the user disposes that buffer, its
 * Disposing event calls Free, which puts a rebuilt or newly created buffer back in the queue.
 * Disposing the pool sets a flag under the same lock Free uses, so buffers returned afterwards are
 * released rather than queued.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Memory
{
    public sealed class BufferPool : IDisposable
    {
        private static BufferPool _currentPool;
        private static uint _currentFrameSize;
        public static string Status => _currentPool?.GetStatus() ?? "";

        private string GetStatus()
        {
            return $"{_inUseBuffers.Count} of {AllocatedBuffers} frame buffers in use.";
        }


        public static IMemoryBuffer Get(uint frameSize)
        {
            // Only a request for exactly the size passed to the last SetBufferSize goes to the
            // pool; any other size gets an unpooled buffer that never returns to a queue.
            if (frameSize == _currentFrameSize)
                return _currentPool.GetFrame();
            return new VirtualAllocAllocator(BufferAllocationType.Unpooled).Allocate(frameSize);
        }

        public static IMemoryBuffer Get(int frameSize)
        {
            return Get((uint)frameSize);
        }

        public static void SetBufferSize(uint frameSize)
        {
            if (frameSize != _currentFrameSize)
            {
                // The old pool's buffers still held by callers are released when those callers
                // dispose them, through Free's disposed branch.
                _currentPool?.Dispose();
                _currentPool = new BufferPool(frameSize);
                _currentFrameSize = frameSize;
            }
        }

        public static int BufferCount => _currentPool.AllocatedBuffers;


        private readonly RenreVia.Base.Utilities.ConcurrentQueue<IMemoryBuffer> _availBuffers = new RenreVia.Base.Utilities.ConcurrentQueue<IMemoryBuffer>();
        private readonly ConcurrentDictionary<IMemoryBuffer,int> _inUseBuffers = new ConcurrentDictionary<IMemoryBuffer, int>();
        private readonly uint _frameSize;
        private bool _disposed;
        private readonly object _disposeLock = new object();

        public int AllocatedBuffers { get; set; }

        private BufferPool(uint frameSize)
        {
            _frameSize = frameSize;
            AllocateBuffers();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void AllocateBuffers()
        {

            // Integer division, minus two, with a floor of three. If PoolSize were 1073741824 and
            // the frame 104857600 bytes, 10 - 2 = 8 buffers; a 400000000-byte frame gives 2 - 2 =
            // 0, raised to 3.
            long numBuffersToAllocate = Allocator.PoolSize / _frameSize - 2;
            numBuffersToAllocate = Math.Max(numBuffersToAllocate, 3);

            try
            {
                for (int i = 0; i < numBuffersToAllocate; i++)
                {
                    var buffer = CreateBuffer(_frameSize);
                    if (buffer != null)
                    {
                        this._availBuffers.Enqueue(buffer);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                // Running out of memory is tolerated once at least four buffers exist; the pool
                // then keeps what it has, and AllocatedBuffers reports that count.
                if (_availBuffers.Count < 4)
                    throw;
            }

            AllocatedBuffers = _availBuffers.Count;
        }

        private IMemoryBuffer CreateBuffer(uint framesize)
        {
            var buffer = new VirtualAllocAllocator(BufferAllocationType.Pooled).Allocate(framesize);
            if(buffer!=null)
                buffer.Disposing+=BufferOnDisposing;
            return buffer;
        }

        private void BufferOnDisposing(object sender, EventArgs eventArgs)
        {
            var buffer = (LockableMemoryBuffer)sender;
            // Unsubscribing stops the disposed instance from calling Free again; the replacement
            // buffer gets its own subscription.
            buffer.Disposing -= BufferOnDisposing;
            this.Free(buffer);
        }

        public IMemoryBuffer GetFrame()
        {
            // Blocks until a buffer is queued; the dictionary value is unused, and the key only
            // marks the buffer as in use for the status text.
            var buffer = this._availBuffers.WaitFor(int.MaxValue);
            _inUseBuffers.AddOrUpdate(buffer, lease => 0, (lease, i) => 0);
            return buffer;
        }

        public void Free(LockableMemoryBuffer freedBuffer)
        {
            lock (_disposeLock)
            {
                if (_disposed)
                {
                    if (freedBuffer is PooledMemoryBuffer pooledBuffer)
                    {
                        pooledBuffer.Release();
                    }
                }
                else
                {
                    _inUseBuffers.TryRemove(freedBuffer, out _);
                    if (freedBuffer is PooledMemoryBuffer pooledBuffer)
                    {
                        var recreatedBuffer = pooledBuffer.Rebuild();
                        recreatedBuffer.Disposing += BufferOnDisposing;
                        _availBuffers.Enqueue(recreatedBuffer);
                    }
                    else
                    {
                        _availBuffers.Enqueue(CreateBuffer(freedBuffer.BufferSize));
                    }

                }
            }
        }

        public void Dispose()
        {

            lock (_disposeLock)
            {
                _disposed = true;
                // Only queued buffers are disposed here; buffers handed out are handled in Free
                // when their users dispose them.
                while (this._availBuffers.Count > 0)
                {
                    this._availBuffers.Dequeue().Dispose();
                }

                this._availBuffers.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        ~BufferPool()
        {
            this.Dispose();
        }


    }
}
