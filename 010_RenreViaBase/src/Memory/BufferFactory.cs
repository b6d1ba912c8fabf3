/*
 * Hands out memory buffers through one of three strategies, chosen once by Instance: a plain pool;
 * a 64-bit factory with bounded VirtualAlloc heaps and a recycle queue for frame-sized buffers;
 * and a 32-bit factory over mapped heaps that keeps only a bounded amount mapped at once. Callers
 * set the frame size with SetPooledBufferSize, and a request of exactly that size is pooled. In
 * the mapped factory, MemoryManager tracks each buffer as locked (mapped, with a lease count),
 * cached (unlocked but still mapped) or stashed (disposed by its user but kept mapped for reuse).
 * It evicts stashed and then cached buffers to keep the mapped total under a fixed ceiling.
 */
using Microsoft.VisualBasic.Devices;
using RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using static System.FormattableString;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using RenreVia.Base.Memory;

namespace RenreVia.Base.Memory
{
    public abstract class BufferFactory
    {
        private static BufferFactory _instance;

        /// <summary>
        /// Created on first read and then kept. A 64-bit process gets BufferFactory64; a 32-bit
        /// process gets MappedBufferFactory only if Allocator chose paging, otherwise the classic
        /// pool. Reading Allocator.UsePagedMemory runs Allocator's static constructor first.
        /// </summary>
        public static BufferFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    if (Environment.Is64BitProcess)
                    {
                        _instance = new BufferFactory64();
                    }
                    else if (Allocator.UsePagedMemory)
                    {
                        _instance = new MappedBufferFactory();
                    }
                    else
                    {
                        _instance = new ClassicBufferFactory();
                    }
                }
                return _instance;
            }
        }

        public abstract int PooledBufferCount { get; }

        public abstract string PoolStatus { get; }

        public abstract void SetPooledBufferSize(uint frameBufferSize);

        public abstract IMemoryBuffer GetBuffer(uint bufferSize);
        public abstract IMemoryBuffer GetBuffer(uint bufferSize, bool pooled);
        public abstract void DropStashedFrames();

        public abstract void Dump();
    }

    /// <summary>
    /// Delegates everything to BufferPool; the pooled flag is ignored, and dropping or dumping does
    /// nothing.
    /// </summary>
    public class ClassicBufferFactory : BufferFactory
    {
        public override int PooledBufferCount => BufferPool.BufferCount;

        public override string PoolStatus => BufferPool.Status;

        public override void SetPooledBufferSize(uint frameBufferSize)
        {
            BufferPool.SetBufferSize(frameBufferSize);
        }

        public override IMemoryBuffer GetBuffer(uint bufferSize)
        {
            return BufferPool.Get(bufferSize);
        }

        public override IMemoryBuffer GetBuffer(uint bufferSize, bool pooled)
        {
            return BufferPool.Get(bufferSize);
        }

        public override void DropStashedFrames()
        {

        }

        public override void Dump()
        {

        }
    }

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class BufferFactory64 : BufferFactory
    {
        /// <summary>
        /// Frame size in bytes; GetBuffer treats a request of exactly this size as pooled. It stays
        /// zero until SetPooledBufferSize is called.
        /// </summary>
        private uint _poolBufferSize;

        /// <summary>
        /// Serialises size changes against Impl_Disposing, so no buffer of the old size is queued
        /// after the queue has been drained.
        /// </summary>
        private readonly object _sizeChangeLock = new object();
        /// <summary>
        /// Pooled buffers handed out and not yet disposed; changed with Interlocked because buffers
        /// come back on other threads.
        /// </summary>
        private int _poolInUseCount;
        /// <summary>
        /// Frame buffers returned by callers, already rebuilt for reuse; one is taken from here
        /// before any new allocation.
        /// </summary>
        private readonly ConcurrentQueue<PooledMemoryBuffer> _waitQueue = new ConcurrentQueue<PooledMemoryBuffer>();
        private readonly LimitedVirtualAllocAllocator _miscAllocator, _poolAllocator;

        /// <summary>
        /// Each limit is the megabyte count (at least 1024) times 1024*1536 bytes, which is 1.5
        /// times that many mebibytes. Example: 1024 gives 1,610,612,736 bytes.
        /// </summary>
        public BufferFactory64()
        {
            var (frameMegabytes, lsMegabytes) = Allocator.NumberOfMegabytesToMap();

            _poolAllocator = new LimitedVirtualAllocAllocator(BufferAllocationType.Pooled,
                Math.Max(frameMegabytes, 1024) * 1024L * 1536L);
            _miscAllocator = new LimitedVirtualAllocAllocator(BufferAllocationType.Unpooled,
                Math.Max(lsMegabytes, 1024) * 1024L * 1536L);
        }

        public override int PooledBufferCount => Allocator.GetNumberOfBuffersInPool(_poolBufferSize);

        public override string PoolStatus => $"{_poolInUseCount} of {PooledBufferCount} frames in use.";

        /// <summary>
        /// Does nothing when the size is unchanged; otherwise it releases every queued buffer,
        /// because each was built for the old size.
        /// </summary>
        public override void SetPooledBufferSize(uint frameBufferSize)
        {
            if (_poolBufferSize == frameBufferSize) return;
            // The wait queue stores cached buffers in a format suitable for use
            // so we need to rebuild the queued buffers for the new required
            // size. This is only supposed to happen at startup.
            lock (_sizeChangeLock)
            {
                while (_waitQueue.Dequeue() is PooledMemoryBuffer buffer)
                {
                    buffer.Release();
                }
                _poolBufferSize = frameBufferSize;
            }
        }

        public override IMemoryBuffer GetBuffer(uint bufferSize)
        {
            // Only an exact size match is pooled; any other size goes straight to the misc
            // allocator with no retry.
            var pooled = bufferSize == _poolBufferSize;
            if (pooled)
            {
                // if we are on a pooled thread, an out of memory thrown by the
                // allocator blocks the thread until there is some available
                // memory. As other threads are using pooled memory and we don't know
                // which ones will be needing memory first, we need to loop..
                IMemoryBuffer result = null;
                // SpinUntil keeps calling until a non-null buffer comes back; an exception thrown
                // by GetBufferImpl still leaves the loop.
                SpinWait.SpinUntil(() =>
                {
                    result = GetBufferImpl(bufferSize, pooled);
                    return result != null;
                });
                return result;
            }
            return GetBufferImpl(bufferSize, pooled);
        }

        /// <summary>
        /// Unlike GetBuffer(uint), the caller chooses whether the buffer is pooled, and there is no
        /// retry loop.
        /// </summary>
        public override IMemoryBuffer GetBuffer(uint bufferSize, bool pooled)
        {
            return GetBufferImpl(bufferSize, pooled);
        }

        /// <summary>
        /// Logs and writes memory diagnostics before rethrowing, so the caller still receives the
        /// OutOfMemoryException.
        /// </summary>
        private IMemoryBuffer GetBufferImpl(uint bufferSize, bool pooled)
        {
            try
            {
                return AllocateTheBuffer(bufferSize, pooled);
            }
            catch (OutOfMemoryException ex)
            {
                Logger.Error($"Failed to allocate {bufferSize} bytes");
                MemoryDiagnostics.Dump(pooled ? BufferCategory.FrameData : BufferCategory.Other, ex.Message);
                throw;
            }
        }

        private IMemoryBuffer AllocateTheBuffer(uint bufferSize, bool pooled)
        {
            if (pooled)
            {
                // A recycled buffer is preferred; a new one is allocated from the bounded pool
                // allocator only when the queue is empty.
                var buffer = _waitQueue.Dequeue() ?? AllocatePoolBuffer(bufferSize);
                if (buffer == null) // we timed out waiting for a buffer or hit the memory limit and couldn't dequeue
                {
                    // Buffers enter the queue only through Impl_Disposing, so this wait depends on
                    // another pooled buffer being disposed.
                    buffer = _waitQueue.WaitFor(int.MaxValue);
                }
                Interlocked.Increment(ref _poolInUseCount);
                // This subscription is what sends the buffer back to the queue when its user
                // disposes it.
                buffer.Disposing += Impl_Disposing;
                return buffer;
            }
            return _miscAllocator.Allocate(bufferSize);
        }

        /// <summary>
        /// Turns hitting the pool limit into null, so AllocateTheBuffer falls back to waiting on
        /// the queue.
        /// </summary>
        private IMemoryBuffer AllocatePoolBuffer(uint bufferSize)
        {
            try
            {
                return _poolAllocator.Allocate(bufferSize);
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes first, so a recycled buffer carries one subscription per hand-out, then
        /// lowers the in-use count. Under the size lock it re-queues a rebuilt buffer of the
        /// current frame size, or releases a buffer left over from an earlier size.
        /// </summary>
        private void Impl_Disposing(object sender, EventArgs e)
        {
            var buffer = (PooledMemoryBuffer)sender;
            buffer.Disposing -= Impl_Disposing;
            Interlocked.Decrement(ref _poolInUseCount);
            lock (_sizeChangeLock)
            {
                // rebuild the size if it's within the current range, otherwise just release it
                if (buffer.BufferSize == _poolBufferSize)
                {
                    _waitQueue.Enqueue((PooledMemoryBuffer)buffer.Rebuild());
                }
                else
                {
                    buffer.Release();
                }
            }
        }

        public override void DropStashedFrames()
        {

        }

        public override void Dump()
        {

        }

    }

    /// <summary>
    /// Serves 32-bit processes that use paging. Every buffer is wrapped in CacheableMemoryBuffer,
    /// so mapping, unmapping and reuse pass through the shared MemoryManager.
    /// </summary>
    public class MappedBufferFactory : BufferFactory
    {
        private uint _poolBufferSize;

        private int _poolInUseCount;

        private readonly MemoryManager _memoryManager = new MemoryManager();

        public MappedBufferFactory()
        {
        }

        public override int PooledBufferCount => Allocator.GetNumberOfBuffersInPool(_poolBufferSize);

        public override string PoolStatus => $"{_poolInUseCount} of {PooledBufferCount} frames in use.";

        public override void SetPooledBufferSize(uint frameBufferSize)
        {
            _poolBufferSize = frameBufferSize;
        }

        public override IMemoryBuffer GetBuffer(uint bufferSize)
        {
            var pooled = bufferSize == _poolBufferSize;
            if (pooled)
            {
                // if we are on a pooled thread, an out of memory thrown by the
                // allocator blocks the thread until there is some available
                // memory. As other threads are using pooled memory and we don't know
                // which ones will be needing memory first, we need to loop..
                IMemoryBuffer result = null;
                SpinWait.SpinUntil(() =>
                {
                    result = GetBufferImpl(bufferSize, pooled);
                    return result != null;
                });
                return result;
            }
            return GetBufferImpl(bufferSize, pooled);
        }

        public override IMemoryBuffer GetBuffer(uint bufferSize, bool pooled)
        {
            return GetBufferImpl(bufferSize, pooled);
        }

        /// <summary>
        /// Frees every stashed buffer at once; GetBufferImpl does the same before its second
        /// allocation attempt.
        /// </summary>
        public override void DropStashedFrames()
        {
            _memoryManager.DropStashedFrames();
        }

        public override void Dump()
        {
            _memoryManager.DumpEverything();
        }

        /// <summary>
        /// A stashed buffer of close size is reused first; otherwise a new one is allocated. On
        /// OutOfMemoryException all stashed buffers are dropped and allocation is tried once more,
        /// and a second failure dumps diagnostics and rethrows. A null from AllocateTheBuffer is
        /// returned as is, and GetBuffer(uint) retries it.
        /// </summary>
        private IMemoryBuffer GetBufferImpl(uint bufferSize, bool pooled)
        {
            var fromStash = _memoryManager.AllocateFromStash(bufferSize);
            if (fromStash != null)
            {
                return fromStash;
            }
            try
            {
                return AllocateTheBuffer(bufferSize, pooled);
            }
            catch (OutOfMemoryException)
            {
                try
                {
                    Logger.Info($"Failed to allocate {bufferSize} bytes at the first try, dropping stashed frames and trying again...");
                    _memoryManager.DropStashedFrames();
                    var result = AllocateTheBuffer(bufferSize, pooled);
                    Logger.Info($"Dropping stashed frames cleared enough space to allocate {bufferSize} bytes");
                    return result;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to allocate {bufferSize} bytes at the second try, sorry..");
                    MemoryDiagnostics.Dump(pooled ? BufferCategory.FrameData : BufferCategory.Other, ex.Message);
                    throw;
                }

            }
        }

        /// <summary>
        /// Allocator.Allocate chooses the mapped heap by type; only pooled buffers are counted in
        /// _poolInUseCount.
        /// </summary>
        private IMemoryBuffer AllocateTheBuffer(uint bufferSize, bool pooled)
        {
            var impl = Allocator.Allocate(pooled ? BufferAllocationType.Pooled : BufferAllocationType.Unpooled, bufferSize);
            if (impl == null)
            {
                // out of memory
                return null;
            }
            if (pooled)
            {
                Interlocked.Increment(ref _poolInUseCount);
                impl.Disposing += Impl_Disposing;
            }

            // The wrapper is handed out instead of the raw buffer, so Dispose and GetAccessLease
            // pass through the memory manager.
            return new CacheableMemoryBuffer(impl, _memoryManager);
        }

        /// <summary>
        /// Raised by the raw pooled buffer; it only lowers the in-use count, because reuse is
        /// handled by the stash.
        /// </summary>
        private void Impl_Disposing(object sender, EventArgs e)
        {
            Interlocked.Decrement(ref _poolInUseCount);
        }

        /// <summary>
        /// Dispose raises the wrapper's own Disposing event and then lets MemoryManager decide
        /// whether the raw buffer is stashed, unmapped or disposed. Leases are taken through the
        /// manager, so overlapping leases share one mapping.
        /// </summary>
        private class CacheableMemoryBuffer : IMemoryBuffer
        {
            private readonly IMemoryBuffer _impl;

            private readonly MemoryManager _memoryManager;

            public CacheableMemoryBuffer(IMemoryBuffer impl, MemoryManager memoryManager)
            {
                _impl = impl;
                _memoryManager = memoryManager;
            }
            public void Dispose()
            {
                Disposing?.Invoke(this, null);
                _memoryManager.HandleDisposedBuffer(_impl);
            }

            public IBufferAccessLease GetAccessLease(bool trackLockUnlock = false)
            {
                return new CachingLease(_impl, _memoryManager, trackLockUnlock);
            }

            public event EventHandler<EventArgs> Disposing;

            public uint BufferSize => _impl.BufferSize;
            public BufferCategory Category => _impl.Category;
        }

        /// <summary>
        /// Constructing the lease maps the buffer, or reuses its mapping, through LockIntoMemory.
        /// Dispose drops only one lock count and leaves the mapping in place as a cached buffer.
        /// </summary>
        private class CachingLease : IBufferAccessLease
        {
            private readonly IMemoryBuffer _impl;

            private readonly MemoryManager _memoryManager;

            public CachingLease(IMemoryBuffer impl, MemoryManager memoryManager, bool trackLockUnlock)
            {
                _impl = impl;
                _memoryManager = memoryManager;
                Buffer = _memoryManager.LockIntoMemory(impl, trackLockUnlock);
            }

            public void Dispose()
            {
                _memoryManager.UnlockFromMemory(_impl);
            }

            public IntPtr Buffer { get; }
        }

        /// <summary>
        /// Public methods that change state take _lock, and the private helpers run under it. A
        /// buffer sits in at most one of the locked dictionary, the cached list or the stash, and
        /// _leases holds the underlying lease of each buffer that is currently mapped.
        /// </summary>
        private class MemoryManager
        {
            private readonly object _lock = new object();
            /// <summary>
            /// Lock count per buffer; the buffer cannot be evicted while its count is above zero.
            /// </summary>
            private readonly Dictionary<IMemoryBuffer, int> _currentlyLockedInMemory = new Dictionary<IMemoryBuffer, int>();

            /// <summary>
            /// Unlocked but still mapped buffers, oldest first; eviction takes from the front.
            /// </summary>
            private readonly List<IMemoryBuffer> _currentlyCachedInMemory = new List<IMemoryBuffer>();
            /// <summary>
            /// Buffers that their users disposed while still mapped, kept for AllocateFromStash;
            /// they are evicted before cached ones.
            /// </summary>
            private readonly List<IMemoryBuffer> _unusedStash = new List<IMemoryBuffer>();

            private readonly Dictionary<IMemoryBuffer, IBufferAccessLease> _leases = new Dictionary<IMemoryBuffer, IBufferAccessLease>();
            /// <summary>
            /// Throws if any lease on the buffer is still open. A mapped buffer is stashed if fewer
            /// than two of its size are already stashed; otherwise it is unmapped and disposed. A
            /// buffer already evicted or never mapped is disposed directly.
            /// </summary>
            public void HandleDisposedBuffer(IMemoryBuffer buffer)
            {
                lock (_lock)
                {
                    if (_currentlyLockedInMemory.ContainsKey(buffer))
                    {
                        throw new InvalidOperationException("disposing of locked buffer");
                    }

                    // if it's still shown as in memory, we can stash it for later
                    if (_currentlyCachedInMemory.Contains(buffer))
                    {
                        if (ShouldStash(buffer))
                        {
                            Stash(buffer);
                        }
                        else
                        {
                            _currentlyCachedInMemory.Remove(buffer);
                            RemoveFromMemory(buffer);
                            // we can just discard in this case
                            buffer.Dispose();
                        }
                    }
                    else
                    {
                        // someone else has seen fit to dispose of it
                        buffer.Dispose();
                    }
                }
            }

            private void Stash(IMemoryBuffer buffer)
            {
                _currentlyCachedInMemory.Remove(buffer);
                _unusedStash.Add(buffer);
            }

            /// <summary>
            /// Static, so DisableMemoryManager turns stashing off for every MappedBufferFactory at
            /// once.
            /// </summary>
            public static bool Disabled { private get; set; }

            private bool ShouldStash(IMemoryBuffer buffer)
            {
                if (Disabled) return false;
                // Keeps at most two stashed buffers of each exact size. Example: with two 8 MB
                // buffers stashed, a third 8 MB buffer is disposed instead.
                return _unusedStash.Count(x => x.BufferSize == buffer.BufferSize) < 2;
            }

            /// <summary>
            /// Three cases: a buffer that is already locked only gains a count and reuses the
            /// stored lease pointer; a cached buffer moves to locked with its mapping intact;
            /// otherwise room is made and a new lease is taken.
            /// </summary>
            public IntPtr LockIntoMemory(IMemoryBuffer buffer, bool trackLockUnlock)
            {
                lock (_lock)
                {
                    // check if we've locked it more than once.. this is allowed
                    if (_currentlyLockedInMemory.ContainsKey(buffer))
                    {
                        _currentlyLockedInMemory[buffer]++;
                        return _leases[buffer].Buffer;
                    }
                    // not already locked in memory, check if it's cached
                    if (_currentlyCachedInMemory.Contains(buffer))
                    {
                        _currentlyCachedInMemory.Remove(buffer);
                        _currentlyLockedInMemory.Add(buffer, 1);
                        return _leases[buffer].Buffer;
                    }

                    // if we get here, we haven't zoned it in yet

                    // check we have enough space
                    var bytesNeeded = (1024 * 1024 * 400) - buffer.BufferSize;
                    // bytesNeeded is a long because int minus uint widens, so it can be negative.
                    // Example: a 100 MB buffer leaves at most 300 MB of other buffers mapped, and
                    // a buffer of 400 MB or more drives the limit to 1 byte, evicting everything
                    // unlocked. The reduction runs before this buffer joins the locked set.
                    ReduceMappedBytesBelow((bytesNeeded > 0) ? (uint)bytesNeeded : 1); // we have to maintain some headroom or it gets confused
                    _currentlyLockedInMemory.Add(buffer, 1);
                    IBufferAccessLease buffer2;
                    try
                    {
                        buffer2 = buffer.GetAccessLease(trackLockUnlock);
                    }
                    catch (Exception)
                    {
                        // mapped memory will pretend it's allocated when the memory is actually paged
                        // so this will force it out most of the way
                        ReduceMappedBytesBelow(1);
                        try
                        {
                            buffer2 = buffer.GetAccessLease(trackLockUnlock);
                        }
                        catch (Exception)
                        {
                            // If the retry also fails, the tracked state is logged and the
                            // exception propagates.
                            DumpEverything();
                            throw;
                        }
                    }

                    // The underlying lease is stored so later locks can reuse its pointer and
                    // eviction can dispose it.
                    _leases[buffer] = buffer2;

                    return buffer2.Buffer;
                }
            }

            public void DumpEverything()
            {
                Logger.Info("The following buffers are currently locked in memory:");
                foreach (var kvp in _currentlyLockedInMemory)
                {
                    Logger.Info($"{kvp.Key.Category}:  {kvp.Key.BufferSize / 1024 / 1024}Mb ({kvp.Key.BufferSize} bytes) ({kvp.Value} locks)");
                }

                Logger.Info("The following buffers are currently cached in memory:");
                foreach (var buf in _currentlyCachedInMemory)
                {
                    Logger.Info($"{buf.Category}:  {buf.BufferSize / 1024 / 1024}Mb ({buf.BufferSize} bytes) ");
                }

                Logger.Info("The following buffers are stashed pending reuse:");
                foreach (var buf in _unusedStash)
                {
                    Logger.Info($"{buf.Category}:  {buf.BufferSize / 1024 / 1024}Mb ({buf.BufferSize} bytes) ");
                }
            }

            /// <summary>
            /// Evicts until the total, which includes locked buffers, is at most canKeep: stashed
            /// buffers are unmapped and disposed first, then cached buffers are only unmapped.
            /// Locked buffers are never evicted, so the loop stops once nothing unlocked remains,
            /// even if the total is still over the limit.
            /// </summary>
            private void ReduceMappedBytesBelow(uint canKeep)
            {
                while (TotalMemoryLoading() > canKeep)
                {
                    // see if we've got a stashed buffer we can drop
                    var canDrop = _unusedStash.FirstOrDefault();
                    if (canDrop != null)
                    {
                        UnStash(canDrop);
                    }
                    else
                    {
                        canDrop = _currentlyCachedInMemory.FirstOrDefault();
                        if (canDrop != null)
                        {
                            UnCache(canDrop);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Sums all three sets in bytes as a long.
            /// </summary>
            private long TotalMemoryLoading()
            {
                return _currentlyCachedInMemory.Sum(x => x.BufferSize)
                       + _currentlyLockedInMemory.Sum(x => x.Key.BufferSize)
                       + _unusedStash.Sum(x => (long)x.BufferSize);
            }

            /// <summary>
            /// The buffer leaves every set but stays alive; a later lock maps it again, and its
            /// later disposal goes straight to Dispose.
            /// </summary>
            private void UnCache(IMemoryBuffer canDrop)
            {
                _currentlyCachedInMemory.Remove(canDrop);
                RemoveFromMemory(canDrop);
            }

            /// <summary>
            /// Unlike UnCache, this disposes the buffer because its user has already let it go; the
            /// size is returned for the tally in DropStashedFrames.
            /// </summary>
            private uint UnStash(IMemoryBuffer canDrop)
            {
                _unusedStash.Remove(canDrop);
                RemoveFromMemory(canDrop);
                canDrop.Dispose();
                return canDrop.BufferSize;
            }

            /// <summary>
            /// Disposing the stored lease releases the mapping, and removing the entry marks the
            /// buffer as unmapped.
            /// </summary>
            private void RemoveFromMemory(IMemoryBuffer canDrop)
            {
                _leases[canDrop].Dispose();
                _leases.Remove(canDrop);
            }

            /// <summary>
            /// Each lease Dispose drops one count. At zero the buffer moves to the end of the
            /// cached list, which makes it the last candidate for eviction, and the Contains check
            /// keeps it from being listed twice.
            /// </summary>
            public void UnlockFromMemory(IMemoryBuffer buffer)
            {
                lock (_lock)
                {
                    _currentlyLockedInMemory[buffer]--;
                    if (_currentlyLockedInMemory[buffer] == 0)
                    {
                        _currentlyLockedInMemory.Remove(buffer);
                        // we've fully unlocked it, so it's now available to a stash/drop
                        if (_currentlyCachedInMemory.Contains(buffer))
                        {
                            _currentlyCachedInMemory.Remove(buffer);
                        }
                        _currentlyCachedInMemory.Add(buffer);
                    }
                }
            }

            /// <summary>
            /// Takes the first stashed buffer that is at least the requested size and less than two
            /// pages larger. With a 4096-byte page, a 1,000,000-byte request accepts up to
            /// 1,008,191 bytes. The match moves to cached, still mapped, and gets a new wrapper.
            /// </summary>
            public IMemoryBuffer AllocateFromStash(uint bufferSize)
            {
                lock (_lock)
                {
                    var stashedBuffer = _unusedStash.FirstOrDefault(x => x.BufferSize >= bufferSize && (x.BufferSize - bufferSize) < Environment.SystemPageSize * 2);
                    if (stashedBuffer == null)
                    {
                        return null;
                    }
                    _unusedStash.Remove(stashedBuffer);
                    _currentlyCachedInMemory.Add(stashedBuffer);
                    return new CacheableMemoryBuffer(stashedBuffer, this);
                }
            }

            public void DropStashedFrames()
            {
                lock (_lock)
                {
                    long bytesDropped = 0;
                    // Iterates a copy because UnStash removes entries from _unusedStash.
                    foreach (var buffer in _unusedStash.ToList())
                    {
                        bytesDropped += UnStash(buffer);
                    }

                    Logger.Info($"Drop stashed frames reclaimed {bytesDropped} bytes of memory.");

                }
            }
        }

        /// <summary>
        /// Sets the shared Disabled flag from construction until Dispose, so buffers disposed in
        /// that span are unmapped and disposed instead of stashed.
        /// </summary>
        public sealed class DisableMemoryManager : IDisposable
        {
            public DisableMemoryManager()
            {
                MemoryManager.Disabled = true;
            }

            public void Dispose()
            {
                MemoryManager.Disabled = false;
            }
        }
    }
}
