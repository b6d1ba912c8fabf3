/*
 * Imports a native frame filter's COM interface through IUnknown, so the property order here fixes
 * the vtable slots: FrameDivisor get and set, FrameCount get, then TimestampFrames get and set.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace FrameFilter
{
	/// <summary>
	/// Interface IFrameFlt
	/// </summary>
	[ComImport]
	[GuidAttribute("CFC01B63-3A89-42AB-86A1-A6401600EE14")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFrameFlt
	{
		[DispId(1)]
		int FrameDivisor
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}

		[DispId(2)]
		int FrameCount
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// TimestampFramesFeature writes 1 or 0 here when its on/off value changes.
		/// </summary>
		[DispId(3)]
		int TimestampFrames
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}
	}

}
