using System;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Memory
{
	/// <summary>
	/// Implements buffer allocation directly via VirtualAlloc / VirtualFree in the NativeMethods subclass
	/// </summary>
	public class VirtualAllocAllocator : IAllocator
	{
		/// <summary>
		/// These are the Win32 MEM_* values, passed unchanged to VirtualAlloc.
		/// </summary>
		[Flags]
		public enum AllocationType : uint
		{
			COMMIT = 0x1000,
			RESERVE = 0x2000,
			RESET = 0x80000,
			LARGE_PAGES = 0x20000000,
			PHYSICAL = 0x400000,
			TOP_DOWN = 0x100000,
			WRITE_WATCH = 0x200000,

		}

		/// <summary>
		/// These are the Win32 PAGE_* values. The *_Modifierflag entries are combined with a base
		/// protection, not used alone.
		/// </summary>
		[Flags]
		public enum MemoryProtection : uint
		{
			EXECUTE = 0x10,
			EXECUTE_READ = 0x20,
			EXECUTE_READWRITE = 0x40,
			EXECUTE_WRITECOPY = 0x80,
			NOACCESS = 0x01,
			READONLY = 0x02,
			READWRITE = 0x04,
			WRITECOPY = 0x08,
			GUARD_Modifierflag = 0x100,
			NOCACHE_Modifierflag = 0x200,
			WRITECOMBINE_Modifierflag = 0x400
		}

		public enum FreeType : uint
		{
			None = 0x0000,
			MEM_DECOMMIT = 0x4000,
			MEM_RELEASE = 0x8000,
		}

		private static class NativeMethods
		{
			/// <summary>
			/// Reserves or commits a region of pages in the virtual address space of the calling process.
			/// Memory allocated by this function is automatically initialized to zero.
			/// If the function succeeds, the return value is the base address of the allocated region of pages.
			/// If the function fails, the return value is NULL. To get extended error information,
			/// call GetLastError. The error code ERROR_COMMITMENT_LIMIT indicates that the page file is full.
			/// </summary>
			/// <param name="lpAddress"></param>
			/// <param name="dwSize"></param>
			/// <param name="flAllocationType"></param>
			/// <param name="flProtect"></param>
			/// <returns></returns>
			[DllImport("kernel32.dll", SetLastError = true)]
			public static extern IntPtr VirtualAlloc(
				IntPtr lpAddress,
				IntPtr dwSize,
				AllocationType flAllocationType,
				MemoryProtection flProtect);

			[DllImport("kernel32.dll", SetLastError = true)]
			public static extern bool VirtualFree(
				IntPtr lpAddress,
				IntPtr dwSize,
				FreeType dwFreeType);
		}

		protected readonly BufferAllocationType _type;
		
		public VirtualAllocAllocator(BufferAllocationType type)
		{
			_type = type;
		}

		/// <summary>
		/// Never returns zero. A failed allocation always ends in an OutOfMemoryException.
		/// </summary>
		protected virtual IntPtr AllocateMemory(BufferCategory category, uint size, bool dumpOnFail = true)
		{
			// Reserve and commit in one call so the whole range is usable at once. On failure
			// VirtualAlloc returns zero instead of throwing.
			var memBuffer = NativeMethods.VirtualAlloc(IntPtr.Zero, new IntPtr(size), AllocationType.COMMIT | AllocationType.RESERVE, MemoryProtection.READWRITE);
			if (memBuffer == IntPtr.Zero)
			{
				// Read straight after the failed call, before the diagnostics dump, whose own
				// calls could overwrite the last error.
				var errCode = Marshal.GetLastWin32Error();
				if (dumpOnFail)
				{
					MemoryDiagnostics.Dump(category, $@"Failing to allocated {size} bytes for a buffer");
				}

				var msg = $@"Failed to allocate {size} bytes for a frame buffer of category {category} due to error {errCode}.";
				if (errCode == 1455)
				{
					msg += "\r\n\r\nYou may be able to resolve this problem by increasing the size of your paging file or setting the size to be automatically managed by Windows.";
				}

				throw new OutOfMemoryException(msg);
			}
			return memBuffer;
		}

		protected virtual void Free(IntPtr buffer, uint size)
		{
			// MEM_RELEASE takes a size of zero and frees the whole region reserved at this
			// address. The size parameter exists so overrides can track it.
			NativeMethods.VirtualFree(buffer, IntPtr.Zero, FreeType.MEM_RELEASE);
		}

		/// <summary>
		/// Free is passed as a method group, so a subclass override is the version each buffer
		/// calls on release.
		/// </summary>
		public IMemoryBuffer Allocate(uint size)
		{
			try
			{
				if (_type == BufferAllocationType.Pooled)
				{
					return new PooledMemoryBuffer(AllocateMemory(BufferCategory.Pooled, size), size, Free);
				}
				else
				{
					return new UnPooledBuffer(AllocateMemory(BufferCategory.Unpooled, size), size, Free);
				}
			}
			catch (OutOfMemoryException ex)
			{
#pragma warning disable RCS1128 // Specify StringComparison.
// AllocateMemory already dumps the memory status
				Logger.Error(ex, $@"Trying to allocate {size} bytes");
#pragma warning restore RCS1128 // Specify StringComparison.
				throw;
			}
		}
	}
}
