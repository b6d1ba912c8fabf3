using System;
using System.Diagnostics;
using Microsoft.VisualBasic.Devices;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Memory
{
	public class MemoryDiagnostics
	{
		/// <summary>
		/// Set while the contiguous check runs, so dumps triggered by its own test allocations are
		/// skipped.
		/// </summary>
		static bool _checking;

		public static void Dump(string reason) => Dump(BufferCategory.Unknown, reason);

		/// <summary>
		/// Dump debug information about the current state of memory
		/// </summary>
		/// <param name="falureCategory">The area of memory that we failed to allocate from</param>
		/// <param name="reason">Why does the memory need dumping?</param>
		public static void Dump(BufferCategory falureCategory, string reason)
		{
			if (_checking)
			{
				// The contiguous memory check creates buffers to test that will also
				// try to dump the memory status and it gets recursive
				return;
			}
			Logger.Debug($@"Failed to allocate buffer of category {falureCategory}");
			Logger.Debug(@"Dumping memory because: " + reason);
			// Get Managed Memory usage
			Logger.Debug($@"GC Memory {GC.GetTotalMemory(false) / 1024 / 1024}Mb");

			// Get unmanaged Usage
			Logger.Debug($@"Process Memory {Process.GetCurrentProcess().PagedMemorySize64 / 1024 / 1024}Mb");

			// Get Physical Memory Usage
			ComputerInfo c = new ComputerInfo();
			Logger.Debug($@"Total Physical Memory {c.TotalPhysicalMemory / 1024 / 1024}Mb");
			Logger.Debug($@"Available Physical Memory {c.AvailablePhysicalMemory / 1024 / 1024}Mb");
			
			Allocator.DumpStatus();
			BufferMonitor.Dump();
			// Runs last because it allocates, which can change the figures logged above.
			CheckContiguousMemory(falureCategory);
		}

		private static void CheckContiguousMemory(BufferCategory failureCategory)
		{
			if (_checking)
			{
				return;
			}
			_checking = true;
			Logger.Info(@"Starting Contiguous Memory Check");
			var allocate = GetAllocatorToTest(failureCategory);

			// Allocate and free 1 MiB, 2 MiB and so on up to 255 MiB in turn. The first failure is
			// logged and ends the check.
			for (uint i = 1; i < 256; i++)
			{
				try
				{
					using (allocate(i * 1048576))
					{
					}
				}
				catch (OutOfMemoryException)
				{
#pragma warning disable RCS1128 // Specify StringComparison.
// Cant use StringComparison in Format
					Logger.Warn($@"Contiguous Memory Check : Allocating {i}Mb failed");
#pragma warning restore RCS1128 // Specify StringComparison.
					// The guard is reset on every exit path. Otherwise every later dump would
					// return early.
					_checking = false;
					return;
				}
				catch (Exception ex)
				{
#pragma warning disable RCS1128 // Specify StringComparison.
// Cant use StringComparison in Format
					Logger.Warn($@"Contiguous Memory Check : Allocating {i}Mb failed due to {ex}");
#pragma warning restore RCS1128 // Specify StringComparison.
					_checking = false;
					return;
				}
			}

			Logger.Info(@"Contiguous Memory Check : Everything OK up to 256Mb");
			_checking = false;
		}

		/// <summary>
		/// Pooled and Unpooled test through the shared factory, and the other categories use a new
		/// unpooled VirtualAlloc allocator. External has no test allocator and throws.
		/// </summary>
		private static Func<uint, IMemoryBuffer> GetAllocatorToTest(BufferCategory failureCategory)
		{
			switch (failureCategory)
			{
				case BufferCategory.Pooled:
					return ui => BufferFactory.Instance.GetBuffer(ui, true);
				case BufferCategory.Unpooled:
					return ui => BufferFactory.Instance.GetBuffer(ui, false);
				case BufferCategory.External:
					throw new NotImplementedException();
				case BufferCategory.Bitmap:
				case BufferCategory.Managed:
				case BufferCategory.Unknown:
					return
						ui =>
						new VirtualAllocAllocator(BufferAllocationType.Unpooled).Allocate(ui);
				default:
					throw new ArgumentOutOfRangeException(nameof(failureCategory), failureCategory, null);
			}
		}
	}
}
