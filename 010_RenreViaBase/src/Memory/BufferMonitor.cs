/*
 * Keeps static, process-wide statistics on buffer memory for diagnostics. Register and UnRegister
 * count live buffers per size in one of three category tables, and GetSummaryStats and Dump turn
 * those counts into byte totals. RegisterLock and RegisterUnLock keep a separate history of lock
 * and unlock events with stack traces for each locked buffer. Dump writes that history to the log
 * alongside the frame and factory dumps. The size tables share one lock, and the lock history uses
 * its own dictionary as its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Memory
{
    public class BufferMonitor
    {
        /// <summary>
        /// Guards the three size tables; Dump takes this lock first and the lock-history lock
        /// inside it.
        /// </summary>
        private static readonly object _lock = new();
        private static readonly Dictionary<uint, uint> _sizeCountsPooled = new();
        private static readonly Dictionary<uint,uint> _sizeCountsUnpooled = new();
        private static readonly Dictionary<uint, uint> _sizeCountsExternal = new();
        /// <summary>
        /// One entry per locked buffer: the address seen at its first lock, a running lock count
        /// and one text line per lock or unlock.
        /// </summary>
        private class LockedMemoryInfo
        {
            public List<string> Activity { get; } = new List<string>();

            public LockedMemoryInfo(IntPtr buffer, uint bufferSize)
            {
                Buffer = buffer;
                BufferSize = bufferSize;
            }

            public IntPtr Buffer { get; }

            private uint BufferSize { get; }

            public int LockCount { get; set; }

            /// <summary>
            /// For example, a 4194304-byte buffer gives a header ending "+4194304 bytes (4.00Mb),
            /// lock count 1", followed by one line per recorded activity.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("======================================================================================");
                sb.AppendLine(
                    $"Buffer at 0x{Buffer.ToHex()}+{BufferSize} bytes ({BufferSize / 1024.0 / 1024:F2}Mb), lock count {this.LockCount}");
                foreach (var act in this.Activity)
                {
                    sb.AppendLine(act);
                }

                return sb.ToString();
            }
        }
        /// <summary>
        /// The first registration of a size creates its count at 1; later ones increment it.
        /// </summary>
        public static void Register(BufferCategory category, uint bufferSize)
        {
            lock (_lock)
            {
                var stats = GetStats(category);
                if (!stats.ContainsKey(bufferSize))
                {
                    stats[bufferSize] = 1;
                }
                else
                {
                    stats[bufferSize]++;
                }
            }
        }

        public static List<long> GetSummaryStats()
        {
            lock (_lock)
            {
                // Returns byte totals in the fixed order Pooled, Unpooled, External, each the sum
                // of size times count; two pooled 1048576-byte buffers make the first element
                // 2097152.
                return new[] { BufferCategory.Pooled, BufferCategory.Unpooled, BufferCategory.External }.Select(x => GetStats(x).Sum(y => y.Key * y.Value))
                    .ToList();
            }

        }

        private static Dictionary<uint, uint> GetStats(BufferCategory category)
        {
            return category switch
            {
                BufferCategory.Pooled => _sizeCountsPooled,
                BufferCategory.Unpooled => _sizeCountsUnpooled,
                BufferCategory.External => _sizeCountsExternal,
                _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
            };
        }

        public static void UnRegister(BufferCategory category, uint bufferSize)
        {
            lock (_lock)
            {
                var stats = GetStats(category);
                // Counts that reach zero stay in the table rather than being removed.
                stats[bufferSize]--;
            }
        }

        public static void Dump()
        {
            lock (_lock)
            {
                foreach (var cat in Enum.GetValues(typeof(BufferCategory)).OfType<BufferCategory>())
                {
                    switch (cat)
                    {
                        case BufferCategory.Pooled:
                        case BufferCategory.External:
                        case BufferCategory.Unpooled:
                            DumpCategory(cat);
                            break;
                        default:
                            break;
                    }
                }
                
                BufferFrame.DumpActive();
                lock (_lockedInMemoryBuffers)
                {
                    foreach (var buff in _lockedInMemoryBuffers.Values)
                        Logger.Info(buff.ToString());
                }
                BufferFactory.Instance.Dump();
            }
        }

        private static void DumpCategory(BufferCategory cat)
        {
            Logger.Info($"Buffer info for category {cat}");
            var allocs = GetStats(cat);
            var totalBytes = allocs.Select(x => x.Key * x.Value * 1.0).Sum();
            Logger.Info($"Total memory size in category : {totalBytes / (1024 * 1024 * 1.0):F3}Mb");
            // Sizes whose count has fallen to zero are left out of the listing; two 1048576-byte
            // buffers print as "2 buffers of size 1048576, totalling 2.000Mb".
            foreach (var a in allocs.Where(x => x.Value != 0))
            {
                Logger.Info($"{a.Value} buffers of size {a.Key}, totalling {a.Key * a.Value / (1024.0 * 1024):F3}Mb");
            }
        }


        private static readonly Dictionary<LockableMemoryBuffer,LockedMemoryInfo> _lockedInMemoryBuffers = new ();
        /// <summary>
        /// A buffer's first lock creates its entry with the given address. Each call then
        /// increments the count and records a UTC timestamp, the address and the stack trace
        /// flattened to one line.
        /// </summary>
        public static void RegisterLock(LockableMemoryBuffer lockableMemoryBuffer, IntPtr buffer, System.Diagnostics.StackTrace stackTrace)
        {
            lock (_lockedInMemoryBuffers)
            {
                if (!_lockedInMemoryBuffers.ContainsKey(lockableMemoryBuffer))
                {
                    _lockedInMemoryBuffers[lockableMemoryBuffer] = new LockedMemoryInfo(buffer, lockableMemoryBuffer.BufferSize);
                }

                var entry = _lockedInMemoryBuffers[lockableMemoryBuffer];
                entry.LockCount++;
                entry.Activity.Add($"Locked at {DateTime.UtcNow:O} at address 0x{buffer.ToHex()} , lockCount={entry.LockCount} at " + stackTrace.ToString().Replace(Environment.NewLine, " "));
                // The check runs after the count and activity are updated, so a mismatching
                // address still leaves its increment and line in the entry.
                if (buffer != entry.Buffer)
                {
                    throw new InvalidOperationException("Unexpected address when incrementing lock count on buffer");
                }
            }
        }

        public static void RegisterUnLock(LockableMemoryBuffer lockableMemoryBuffer, System.Diagnostics.StackTrace stackTrace, bool droppedFromMemory)
        {
            lock (_lockedInMemoryBuffers)
            {
                // Needs an entry from an earlier RegisterLock; the dictionary indexer throws
                // KeyNotFoundException otherwise.
                var entry = _lockedInMemoryBuffers[lockableMemoryBuffer];
                entry.LockCount--;
                entry.Activity.Add($"Unlocked at {DateTime.UtcNow:O} at address 0x{entry.Buffer.ToHex()}, lockCount={entry.LockCount} at " + stackTrace.ToString().Replace(Environment.NewLine, " "));
                // droppedFromMemory must be true exactly when this unlock brings the count to
                // zero. After two locks, the first unlock must pass false (count 1) and the second
                // true (count 0), which removes the entry.
                if (droppedFromMemory != (entry.LockCount == 0))
                {
                    throw new InvalidOperationException(
                        $"Mismatch between droppedFromMemory={droppedFromMemory} and LockCount now {entry.LockCount}");
                }

                if (droppedFromMemory)
                {
                    _lockedInMemoryBuffers.Remove(lockableMemoryBuffer);
                }
            }

        }
    }
}
