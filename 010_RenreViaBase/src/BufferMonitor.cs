/*
 * Keeps process-wide counts of how many buffers of each byte size exist in three categories, so
 * memory use can be logged on demand. Register and UnRegister change a per-size count in the
 * dictionary that GetStats picks for the category. Dump walks every category and logs totals. All
 * three public methods take the same static lock, so the dictionaries are not changed concurrently
 * through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class BufferMonitor
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Maps a buffer size in bytes to the number of live buffers of that size; there is one
        /// such dictionary per category.
        /// </summary>
        private static readonly Dictionary<uint, uint> _sizeCountsPooled = new Dictionary<uint, uint>();
        private static readonly Dictionary<uint, uint> _sizeCountsUnpooled = new Dictionary<uint, uint>();
        private static readonly Dictionary<uint, uint> _sizeCountsExternal = new Dictionary<uint, uint>();

        public enum BufferCategory
        {
            Pooled,
            Unpooled,
            External
        }

        /// <summary>
        /// The first registration of a size creates its entry with a count of 1, and later
        /// registrations increment it.
        /// </summary>
        public static void Register(BufferCategory category, uint bufferSize)
        {
            lock (_lock)
            {
                var d = GetStats(category);
                if (!d.ContainsKey(bufferSize))
                {
                    d[bufferSize] = 1;
                }
                else
                {
                    d[bufferSize]++;
                }
            }
        }

        private static Dictionary<uint, uint> GetStats(BufferCategory category)
        {
            switch (category)
            {
                case BufferCategory.Pooled:
                    return _sizeCountsPooled;
                case BufferCategory.Unpooled:
                    return _sizeCountsUnpooled;
                case BufferCategory.External:
                    return _sizeCountsExternal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }
        }

        /// <summary>
        /// The size must already have been registered for this category, otherwise the dictionary
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public static void UnRegister(BufferCategory category, uint bufferSize)
        {
            lock (_lock)
            {
                var d = GetStats(category);
                d[bufferSize]--;
            }
        }

        public static void Dump()
        {
            lock (_lock)
            {
                foreach (var category in Enum.GetValues(typeof(BufferCategory)).OfType<BufferCategory>())  
                {
                    DumpCategory(category);
                }
            }
        }

        private static void DumpCategory(BufferCategory cat)
        {
            Logger.Info($"Buffer info for category {cat}");
            var d = GetStats(cat);
            // Multiplying by 1.0 turns size times count into a double, so the product cannot
            // overflow uint. For example, three 4,194,304-byte buffers total 12,582,912 bytes,
            // which logs as 12.000Mb.
            var totalMemory = d.Select(x => x.Key*x.Value*1.0).Sum();
            Logger.Info($"Total memory size in category : {totalMemory/1024/1024:F3}Mb");
            // A size whose count has dropped to zero keeps its key but is left out of the per-size
            // lines.
            foreach (var s in d.Where(x => x.Value != 0))
            {
                Logger.Info($"{s.Value} buffers of size {s.Key}, totalling {s.Key * (double)s.Value / 1024 / 1024:F3}Mb");
            }
        }
    }
}
