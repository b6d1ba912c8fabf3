/*
 * Decides at startup whether memory comes from memory-mapped paged heaps or from plain
 * VirtualAlloc buffers, and routes each allocation to the matching allocator. The static
 * constructor calls NumberOfMegabytesToMap, which weighs user settings, the licence and physical
 * memory, then stores the heap sizes and UsePagedMemory. The two lazy heaps read those sizes only
 * when first used, so they see the computed values. Allocate goes through GetAllocator, which
 * falls back to a new VirtualAllocAllocator whenever paging is off or a heap failed to build.
 */
using RenreVia.Base.Utilities;
using System;
using System.Windows.Forms;
using static System.FormattableString;

namespace RenreVia.Base.Memory
{
    public static class Allocator
    {
        /// <summary>
        /// User option; it only forces paging off in NumberOfMegabytesToMap when the process is
        /// also 32-bit.
        /// </summary>
        private static readonly PersistedBool _userEnabledPagedMemory = new PersistedBool("Memory.UsePaged", true);

        /// <summary>
        /// Minimum megabytes per heap: both limits are raised to it, and without the MaxMemory
        /// licence feature the persisted limits are reset to it.
        /// </summary>
        private const int _mappingFloor = 1024;
        private static readonly PersistedInt _pageMemoryLimit = new PersistedInt("Memory.PageLimit.Pooled", _mappingFloor);
        private static readonly PersistedInt _pageMemoryLimitUnpooled = new PersistedInt("Memory.PageLimit.Unpooled", _mappingFloor);

        /// <summary>
        /// Default byte sizes, replaced in the static constructor when mapping is enabled; they are
        /// read only when a lazy heap is first created.
        /// </summary>
        private static long _poolSize = 1024L*1024*1024; // 1 GB
        private static long _nonPoolSize = 512L*1024*1024; // 512 MB

        private static readonly Lazy<IMemoryMappedAllocator> _mappedPoolAllocator,
            _mappedNonPoolAllocator;

        static Allocator()
        {
            // Lazy defers building a heap until its first use, and the closures read the size
            // fields at that point, so the assignments below still take effect. A failed build
            // yields null, which Lazy keeps, so it is not retried.
            _mappedPoolAllocator = new Lazy<IMemoryMappedAllocator>(() => CreateMemoryMappedHeap(_poolSize, BufferAllocationType.Pooled));
            _mappedNonPoolAllocator = new Lazy<IMemoryMappedAllocator>(() => CreateMemoryMappedHeap(_nonPoolSize, BufferAllocationType.Unpooled));
            var (itemframeMegabytes, itemliveStackMegabytes) = NumberOfMegabytesToMap();
            var frameMegabytes = itemframeMegabytes;
            if (frameMegabytes > 0)
            {
                UsePagedMemory = true;
                var liveStackMegabytes = itemliveStackMegabytes;
                // Sizes arrive in megabytes: 2048 becomes 2048*1024*1024 = 2,147,483,648 bytes,
                // and the L suffix keeps the product in long.
                _poolSize = frameMegabytes * 1024L * 1024;
                _nonPoolSize = liveStackMegabytes * 1024L * 1024;
                Logger.Info($"Assigning {liveStackMegabytes}Mb to non-pool memory and {frameMegabytes}Mb to the frame pool.");
            }
            else
            {
                UsePagedMemory = false;
            }
        }

        public static bool UsePagedMemory { get; private set; }

        /// <summary>
        /// Returns (0, 0) when paging must stay off; otherwise it returns both sizes in megabytes,
        /// each at least _mappingFloor. The checks run in order: the user option, then the licence
        /// cap (written back to the persisted limits), then physical-memory gates and proportional
        /// scaling, which apply only to 32-bit processes. BufferFactory64 also calls it to size its
        /// limits.
        /// </summary>
        public static (int frameMegabytes, int liveStackMegabytes) NumberOfMegabytesToMap()
        {
            if (!_userEnabledPagedMemory && !Environment.Is64BitProcess)
            {
                Logger.Info("Paged memory disabled by user option");
                return (0, 0);
            }

            // If the license check doesn't allow more mapped memory than the default,
            // then don't bother alloting any more even if the user wants
            if (LicenseProxy.Instance != null && !LicenseProxy.Instance.CanUseFeatureNoDemoNoUI(FeatureInfo.MaxMemory) && _pageMemoryLimit.Value > _mappingFloor)
            {
                Logger.Info("Paged reduced to 1024Mb - no RenreVia Pro license");
                _pageMemoryLimit.Value = _mappingFloor;
                _pageMemoryLimitUnpooled.Value = _mappingFloor;
            }

            // ComputerInfo reports bytes; dividing twice by 1024 gives megabytes.
            var ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
            var totalMegabytes = ci.TotalPhysicalMemory / 1024 / 1024;
            var availableMegabytes = (int)(ci.AvailablePhysicalMemory / 1024 / 1024);
            Logger.Info($"Paged memory check based on total memory of {totalMegabytes}Mb, available of {availableMegabytes}Mb");
            // A 64-bit process skips these gates and goes straight to the configured limits.
            if (!Environment.Is64BitProcess)
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    if (totalMegabytes < 4100)
                    {
                        Logger.Info("Paged memory disabled on 64 bit OS with <4000Mb total memory");
                        return (0, 0);
                    }

                    if (availableMegabytes < 500)
                    {
                        Logger.Info("Paged memory disabled on 64 bit OS with <500Mb available memory");
                        return (0, 0);
                    }
                }
                else
                {
                    Logger.Info("Paging memory disabled on 32 bit OS");
                    return (0, 0);
                }
            }

            var frameMegabytes = Math.Max(_mappingFloor, _pageMemoryLimit.Value);
            var liveStackMegabytes = Math.Max(_mappingFloor, _pageMemoryLimitUnpooled.Value);

            // Scales both requests in proportion to available memory and then reapplies the floor.
            // Example: frame 2048 and live stack 1024 with 1500 available gives 2048*1500/3072 =
            // 1000 and 1024*1500/3072 = 500, both raised back to 1024.
            if (!Environment.Is64BitProcess && availableMegabytes < (frameMegabytes + liveStackMegabytes))
            {
                Logger.Info($"Reducing paged memory limit from {_pageMemoryLimit.Value + _pageMemoryLimitUnpooled.Value}Mb to {availableMegabytes}Mb due to limited available physical memory");
                var requestedTotalMegabytes = liveStackMegabytes + frameMegabytes;
                frameMegabytes = Math.Max(_mappingFloor, (frameMegabytes * availableMegabytes) / requestedTotalMegabytes);
                liveStackMegabytes = Math.Max(_mappingFloor, (liveStackMegabytes * availableMegabytes) / requestedTotalMegabytes);
            }

            Logger.Info($"Paged memory enabled at {frameMegabytes}Mb for Frame Cache and {liveStackMegabytes}Mb for LiveStack/Misc on {(Environment.Is64BitOperatingSystem ? 64 : 32)} bit system.");
            if (frameMegabytes > _mappingFloor || liveStackMegabytes > _mappingFloor)
            {
                // Check that the license to see what level is permitted, but don't show the
                // Pro license nag because they set it explicitly
                LicenseProxy.Instance?.CanUseFeatureNoDemo(FeatureInfo.MaxMemory.ChangeDescription($"Max Memory (using {liveStackMegabytes + frameMegabytes}Mb"));
            }
            return (frameMegabytes, liveStackMegabytes);
        }

        /// <summary>
        /// With paging off the pool size is a fixed byte count instead of the mapped heap size;
        /// GetNumberOfBuffersInPool divides this value.
        /// </summary>
        public static long PoolSize => UsePagedMemory ? _poolSize : 314572800L;

        /// <summary>
        /// On any exception it logs, shows a warning box, turns UsePagedMemory off for the rest of
        /// the run and returns null, so GetAllocator switches both types to VirtualAlloc from then
        /// on.
        /// </summary>
        private static IMemoryMappedAllocator CreateMemoryMappedHeap(long size, BufferAllocationType heapType)
        {
            try
            {
                return new MultiFilePagedAllocator(size, heapType, 3221225472u);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"setting up paged allocator for {size} {heapType}");
                MessageBoxHub.Instance.Show($"Not enough memory was available to allocate {size / 1024 / 1024}Mb for {DescribeHeapType(heapType)}.\r\n\r\nRenreVia is going to have to fall back to classic memory mode.\r\n\r\nTry reducing the amount of memory allocated in the memory settings or increasing windows page file size and then restarting RenreVia.", "Not enough memory!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                UsePagedMemory = false;
                return null;
            }

        }

        private static string DescribeHeapType(BufferAllocationType heapType)
        {
            switch (heapType)
            {
                case BufferAllocationType.Pooled:
                    return "Frame Cache";
                case BufferAllocationType.Unpooled:
                    return "Live Stack/Misc";
                default:
                    throw new ArgumentOutOfRangeException(nameof(heapType), heapType, null);
            }
        }

        public static IMemoryBuffer Allocate(BufferAllocationType type, uint size)
        {
            return GetAllocator(type).Allocate(size);
        }

        public static void DumpStatus()
        {
            // Reading .Value builds a heap here if no allocation has done so yet; a heap that is
            // null is skipped.
            if (UsePagedMemory && !Environment.Is64BitProcess)
            {
                Logger.Info("Allocator is using paged memory");
                Logger.Info("Pooled Buffer Store:");
                _mappedPoolAllocator.Value?.DumpStatus();
                Logger.Info("UnPooled Buffer Store:");
                _mappedNonPoolAllocator.Value?.DumpStatus();
            }
            else
            {
                Logger.Info("Allocator is using VirtualAlloc");
            }
        }

        /// <summary>
        /// When paging is off or the chosen heap is null, each call creates a fresh
        /// VirtualAllocAllocator; the two mapped heaps are shared.
        /// </summary>
        private static IAllocator GetAllocator(BufferAllocationType type)
        {
            if (!UsePagedMemory) return new VirtualAllocAllocator(type);

            switch (type)
            {
                case BufferAllocationType.Pooled:
                    return (IAllocator)_mappedPoolAllocator.Value ?? new VirtualAllocAllocator(type);
                case BufferAllocationType.Unpooled:
                    return (IAllocator)_mappedNonPoolAllocator.Value ?? new VirtualAllocAllocator(type);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Zero guards the division. Example: paged with a 1 GB _poolSize and 8 MB frames gives
        /// 1073741824 / 8388608 = 128 buffers.
        /// </summary>
        public static int GetNumberOfBuffersInPool(uint poolBufferSize)
        {
            if (poolBufferSize == 0)
                return 1;
            return (int)(PoolSize / poolBufferSize);
        }
    }
}
