/*
 * Logs a memory snapshot for diagnosis: the managed heap, process paged memory, physical memory
 * from ComputerInfo, and BufferMonitor's per-category tallies. It then probes how large a single
 * native allocation can be made, to spot fragmentation.
 */
using System.Diagnostics; // for process memory size
using Microsoft.VisualBasic.Devices;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class MemoryDiagnostics
    {
        private static bool _checking;

        public static void Dump(string reason)
        {
            Logger.Debug($"Dumping memory because: {reason}");

            // Memory currently allocated on the managed heap
            Logger.Debug($"GC Memory {(System.GC.GetTotalMemory(false) / 1024) / 1024}Mb");

            // Overall process memory size
            Logger.Debug($"Process Memory {(Process.GetCurrentProcess().PagedMemorySize64 / 1024) / 1024}Mb");
            var ci = new ComputerInfo();
            Logger.Debug($"Total Physical Memory {ci.TotalPhysicalMemory / 1024 / 1024}Mb");
            Logger.Debug($"Available Physical Memory {ci.AvailablePhysicalMemory / 1024 / 1024}Mb");

            BufferMonitor.Dump();

            // Try increasingly large contiguous allocations to see if memory has become fragmented
            CheckContiguousMemory();
        }

        private static void CheckContiguousMemory()
        {
            // Skips the probe if one is already running; the guard is a plain static flag.
            if (_checking)
            {
                return;
            }
            _checking = true;
            Logger.Info("Starting Contiguous Memory Check");
            // Allocates and frees 1MB, then 2MB, and so on up to 255MB, stopping at the first
            // failure. If the 40MB allocation fails, 39MB was the largest that succeeded.
            for (int i = 1; i < 256; i++)
            {
                try
                {
                    Allocator.Free(Allocator.Allocate(i*1024*1024, false));
                }
                catch (System.OutOfMemoryException)
                {
                    Logger.Warn($"Contiguous Memory Check : Allocating {i}Mb failed");
                    // The flag is reset on every exit path, so later dumps can probe again.
                    _checking = false;
                    return;
                }
                catch (System.Exception ex)
                {
                    Logger.Warn($"Contiguous Memory Check : Allocating {i}Mb failed due to {ex}");
                    _checking = false;
                    return;
                }
            }

            Logger.Info("Contiguous Memory Check : Everything OK up to 256Mb");
            _checking = false;
        }
    }
}
