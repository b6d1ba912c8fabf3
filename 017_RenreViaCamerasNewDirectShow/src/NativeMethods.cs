using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using DirectShowLib;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Cameras.NewDirectShow;
using RenreVia.Base;

namespace RenreVia.Cameras.NewDirectShow
{
	/// <summary>
	/// Thin P/Invoke declarations for COM library calls. ComBase derives from this class so its
	/// helpers can call them unqualified. Each returns a raw HRESULT, except
	/// OleCreatePropertyFrame, where PreserveSig = false makes the runtime throw on a failure code.
	/// </summary>
	public class NativeMethods
	{
		/// <summary>The CreateBindCtx function is a helper function that creates a bind context.</summary>
		/// <param name="reserved">Reserved for future use.</param>
		/// <param name="ppbc">The bind context used in a calling IMoniker::BindToObject.</param>
		[DllImport("ole32.dll")]
		[SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
		public static extern int CreateBindCtx(uint reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);

		/// <summary>Converts a string into a moniker that identifies the object named by the string.</summary>
		/// <param name="pbc">Pointer to the IBindCtx interface on the bind context object to be used in this binding operation.</param>
		/// <param name="szUserName">Pointer to a zero-terminated wide character string containing the display name to be parsed.</param>
		/// <param name="pchEaten">Pointer to ULONG in which this method returns the number of characters of szUserName that were consumed.</param>
		/// <param name="ppmk">Address of IMoniker pointer variable that receives the interface pointer to the moniker that was built from szUserName.</param>
		[DllImport("ole32.dll")]
		internal static extern int MkParseDisplayName([MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc,
													  [MarshalAs(UnmanagedType.LPWStr)] string szUserName,
													  out uint pchEaten,
													  out System.Runtime.InteropServices.ComTypes.IMoniker ppmk);

		/// <summary>
		///     Displays a modal dialog box that contains a property sheet with a collection of property pages belonging to
		///     the specified objects.
		/// </summary>
		/// <param name="hwndOwner">Handle to the owner window.</param>
		/// <param name="x">Horizontal position of the dialog box, in <c>HIMETRIC</c> units.</param>
		/// <param name="y">Vertical position of the dialog box, in <c>HIMETRIC</c> units.</param>
		/// <param name="lpszCaption">Pointer to a caption to use for the property sheet or <see langword="null" />.</param>
		/// <param name="cObjects">Number of objects for which to display properties.</param>
		/// <param name="lplpUnk">
		///     Pointer to as many IUnknown pointers as indicated by the <paramref name="cObjects" /> parameter.
		///     These IUnknown pointers identify the objects whose property pages are to be displayed.
		/// </param>
		/// <param name="cPages">Number of property page identifiers being passed in <paramref name="lpPageClsID" />.</param>
		/// <param name="lpPageClsID">
		///     Pointer to an array of property page CLSIDs. If this parameter is <see langword="null" />, the
		///     object's entire set of property pages are retrieved.
		/// </param>
		/// <param name="lcid">Locale identifier that specifies the correct international settings.</param>
		/// <param name="dwReserved">Reserved. Set to zero.</param>
		/// <param name="lpvReserved">Reserved. Set to Nothing.</param>
		[DllImport("olepro32.dll", PreserveSig = false)]
		internal static extern void OleCreatePropertyFrame(IntPtr hwndOwner, uint x, uint y, [MarshalAs(UnmanagedType.LPWStr)] string lpszCaption, uint cObjects,
														 [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 4)] [In] object[] lplpUnk,
														 uint cPages, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] [In] Guid[] lpPageClsID,
														 uint lcid, uint dwReserved, IntPtr lpvReserved);

		/// <summary>Provides access to the system-supplied running object table (ROT).</summary>
		/// <param name="reserved">Reserved for future use; must be zero.</param>
		/// <param name="pprot">Address of IRunningObjectTable* pointer variable that receives the interface pointer to the ROT.</param>
		[DllImport("ole32.dll")]
		internal static extern int GetRunningObjectTable(uint reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable pprot);

		/// <summary>The CreateItemMoniker function is a helper function that creates an item moniker.</summary>
		/// <param name="lpszDelim">Pointer to a null-terminated wide character string containing the item moniker's delimiter.</param>
		/// <param name="lpszItem">Pointer to a null-terminated wide character string containing the item moniker's display value.</param>
		/// <param name="ppmk">Address of IMoniker* pointer variable that receives the interface pointer to the new item moniker.</param>
		[DllImport("ole32.dll")]
		[SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
		public static extern int CreateItemMoniker([MarshalAs(UnmanagedType.LPWStr)] string lpszDelim,
												   [MarshalAs(UnmanagedType.LPWStr)] string lpszItem,
												   out System.Runtime.InteropServices.ComTypes.IMoniker ppmk);
	}

	/// <summary>Helper class to hide DirectShow-specific details.</summary>
	/// <remarks>Consolidate all general helper methods into this class for provide single point of access.</remarks>
	public class ComBase : NativeMethods
	{
		#region Constants

		/// <summary>
		/// Flags for IRunningObjectTable.Register that combine with bitwise OR, e.g. 0x1 | 0x2 =
		/// 0x3 keeps the registration alive and lets any client see it.
		/// </summary>
		public const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x1;
		public const int ROTFLAGS_ALLOWANYCLIENT = 0x2;

		/// <summary>The HRESULT to indicate there is an invalid argument in a method call.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
		public const uint E_INVALIDARG = 0x80000003;

		/// <summary>The HRESULT indicating that an operation could not be completed by a transform because it has insufficeint memory remaining.</summary>
		public const uint E_OUTOFMEMORY = 0x8007000EU;

		/// <summary>The HRESULT indicating that a pointer passed to a method was invalid.</summary>
		public const uint E_POINTER = 0x80004003;

		/// <summary>The HRESULT to indicate that an object which is of the right type was not registered or failed its initialization.</summary>
		public const uint E_CLASSNOTREG = 0x80040154;

		/// <summary>The method is not implemented</summary>
		public const uint E_NOTIMPL = 0x80004001;

		/// <summary>The specified class does not implement the requested interface.</summary>
		public const uint E_NOINTERFACE = 0x80004002;

		/// <summary>HRESULT that indicates a function succeeded (HRESULT equivalent of <see langword="true" />).</summary>
#pragma warning disable 0414, 419
		public const int NOERROR = 0;
		/// <summary>
		/// S_OK equals NOERROR. S_false (1) also counts as success for SUCCEEDED, so code that must
		/// tell "no more items" apart from success has to compare with S_OK.
		/// </summary>
		public const int S_OK = 0x0;
		public const int S_false = 0x1;
#pragma warning restore 0414, 419

		/// <summary>The result code indicating that there is no preview pin available for the indicated stream.</summary>
		public const int VFW_S_NOPREVIEWPIN = 262782;

		/// <summary>A severe, unrecoverable failure has occurred.</summary>
		public const uint E_FAIL = 0x80004005;

		/// <summary>Windows message that indicates a change in the graph.</summary>
		public const int WM_FGNOTIFY = 0x0401;

		/// <summary>Window navigation constant</summary>
		public const int WS_CHILD = 0x40000000;

		/// <summary>Used in <see cref="VIDEOINFOHEADER" /></summary>
		public const int  VERSIZE = 40;

		/// <summary>Used in <see cref="VIDEOINFOHEADER" /></summary>
		public const int DESCSIZE = 80;

		/// <summary>The device event is a change in a device interface.</summary>
		public const int DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;

		/// <summary>
		/// These are instance fields rather than constants because a Guid cannot be const, so every
		/// ComBase-derived object carries its own copies.
		/// </summary>
		public Guid AMPROPSETID_Pin = new Guid(0x9B00F101, 0x1567, 0x11D1, 0xB3, 0xF1, 0x00, 0xAA, 0x00, 0x37, 0x61, 0xC5);

		/// <summary>Represents the category of devices that capture audio, such as microphones.</summary>
		public Guid CLSID_AudioInputDeviceCategory = new Guid(0x33D9A762, 0x90C8, 0x11D0, 0xBD, 0x43, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		public Guid CLSID_Dump = new Guid("36a5f770-fe4c-11ce-a8ed-00aa002feab5");

		/// <summary>Represents the Filter Graph Manager, which is the component that builds and controls filter graphs.</summary>
		public Guid CLSID_FilterGraph = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");

		/// <summary>Represents the System Device Enumerator, which is a standard enumerator of DirectShow filters.</summary>
		public Guid CLSID_SystemDeviceEnum = new Guid(0x62BE5D10, 0x60EB, 0x11d0, 0xBD, 0x3B, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		/// <summary>Represents the category of devices that capture video, such as Web cameras.</summary>
		public Guid CLSID_VideoInputDeviceCategory = new Guid(0x860BB310, 0x5D01, 0x11D0, 0xBD, 0x3B, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		/// <summary>
		/// Identifies the IAMVideoCompression interface.
		/// Provides access to the frame rate, time per frame, and key frame rate for devices that compress video frames.
		/// </summary>
		public Guid IID_IAMVideoCompression = new Guid(0xC6E13343, 0x30AC, 0x11d0, 0xA1, 0x8C, 0x00, 0xA0, 0xC9, 0x11, 0x89, 0x56);

		public Guid IID_IBaseFilter = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");

		public Guid IID_IPropertyBag = new Guid("55272A00-42CB-11CE-8135-00AA004BB851");

		public Guid KSCATEGORY_ENCODER = new Guid(0x19689BF6, 0xC384, 0x48fd, 0xAD, 0x51, 0x90, 0xE5, 0x8C, 0x79, 0xF7, 0x0B);

		public Guid KSCATEGORY_MULTIPLEXER = new Guid(0x236C9559, 0xADCE, 0x4736, 0xBF, 0x72, 0xBA, 0xB3, 0x4E, 0x39, 0x21, 0x96);

		public Guid KSMEDIUMSETID_Standard = new Guid("4747B320-62CE-11CF-A5D6-28DB04C10000");

		#endregion

		

		/// <summary>Helper method to bind GenericComObject to its CLSID.</summary>
		/// <typeparam name="T">Type of <see cref="ComInterop.GenericComObject{T}" /> to retrieve.</typeparam>
		/// <param name="moniker">
		///     Pointer to an IMoniker interface on the moniker to be bound. This parameter cannot be <see langword="null" />.
		/// </param>
		/// <param name="pbc">IBindCtx interface on the bind context object to be used in this binding operation. This parameter cannot be <see langword="null" />.</param>
		/// <param name="pmkToLeft">
		///     Pointer to an IMoniker interface on the moniker that represents the composite moniker made of the
		///     moniker that roots this method, followed by all the components to its left. This parameter can be <see langword="null" />.
		/// </param>
		/// <returns>Object that exposes IBaseFilter interface</returns>
		public static T BindToStorage<T>([Out] [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IMoniker moniker,
										 [In] [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc,
										 [In] [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IMoniker pmkToLeft) where T : class
		{
			// The requested interface ID is whatever GUID the runtime reports for T, so T must be
			// declared with the interface's GuidAttribute.
			var g = typeof(T).GUID;
			// This call is not wrapped, unlike in BindToObject, so a failed bind reaches the
			// caller as an exception.
			moniker.BindToStorage(pbc, pmkToLeft, ref g, out var o);
			// `as` gives null rather than throwing when the bound object does not expose T.
			return o as T;
		}

		/// <summary>Helper method to bind GenericComObject to its CLSID.</summary>
		/// <typeparam name="T">Type of <see cref="ComInterop.GenericComObject{T}" /> to retrieve.</typeparam>
		/// <param name="moniker">
		///     Pointer to an IMoniker interface on the moniker to be bound. This parameter cannot be <see langword="null" />.
		/// </param>
		/// <param name="pbc">IBindCtx interface on the bind context object to be used in this binding operation. This parameter cannot be <see langword="null" />.</param>
		/// <param name="pmkToLeft">
		///     Pointer to an IMoniker interface on the moniker that represents the composite moniker made of the
		///     moniker that roots this method, followed by all the components to its left. This parameter can be <see langword="null" />.
		/// </param>
		/// <returns>Object that exposes IBaseFilter interface</returns>
		public static T BindToObject<T>([In] [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IMoniker moniker,
										[In] [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc,
										[In] [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IMoniker pmkToLeft) where T : class
		{
			// Any exception from the bind is swallowed and reported as null, so callers must check
			// the result.
			try
			{
				var g = typeof(T).GUID;
				moniker.BindToObject(pbc, pmkToLeft, ref g, out var o);
				return o as T;
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		/// <summary>Failed status of hr</summary>
		/// <param name="hr">HRESULT to cast <see langword="int" />.</param>
		/// <returns>true if operation fails, false if operation succeeded.</returns>
		public static bool FAILED(int hr)
		{
			// Each call with a failure code writes a log entry, so testing the same result twice
			// logs it twice.
			if (SUCCEEDED(hr)) return false;
			Logger.LogIfFailed(hr);
			return true;
		}

		/// <summary>Succeeded status of hr</summary>
		/// <param name="hr">HRESULT to cast <see langword="int" />.</param>
		/// <returns>true if operation succeeded, false if operation fails.</returns>
		public static bool SUCCEEDED(int hr)
		{
			// Success is decided by the sign bit alone. Positive informational codes such as
			// S_false and VFW_S_NOPREVIEWPIN count as success.
			return hr >= 0;
		}

		/// <summary>Helper method to typecast an HRESULT to an <see langword="int" />.</summary>
		/// <param name="value">The value</param>
		/// <returns>The value cast to an <see langword="int" />.</returns>
		public static int HRESULT(uint value)
		{
			// This reinterprets the bits rather than converting the value, e.g. E_POINTER
			// 0x80004003 becomes -2147467261. `unchecked` prevents an overflow exception in
			// checked builds.
			return unchecked((int)value);
		}

		public static object CreateInstance(Guid clsid)
		{
			// Activator.CreateInstance throws a COMException when the class cannot be created.
			return Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
		}

		/// <summary>Helper method to make deleting DirectShow objects a breeze.</summary>
		/// <param name="mediaType">Media type structure to delete</param>
		public static void DeleteMediaType(AMMediaType mediaType)
		{
			// Frees the format block the media type points to. The structure's format data must
			// not be used afterwards.
			DsUtils.FreeAMMediaType(mediaType);
		}

		/// <summary>Helper method to update media types used in DirectShow objects.</summary>
		/// <param name="pmt">Media type</param>
		/// <param name="pvi">Video info header</param>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		public static void UpdateMediaType(AMMediaType pmt, VideoInfoHeader pvi)
		{
			// Overwrites the existing format block in place, so formatPtr must already hold a
			// block at least the size of VideoInfoHeader. Passing true frees references held by
			// the old contents first.
			Marshal.StructureToPtr(pvi, pmt.formatPtr, true);
		}

		/// <summary>Helper method to assert pmt is the Video Info Header</summary>
		/// <param name="pmt">AMMediaType</param>
		/// <returns>Video info header</returns>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		public static VideoInfoHeader MakeVideoInfoHeader(AMMediaType pmt)
		{
			// Reads formatPtr as a VideoInfoHeader without checking the format type. The result is
			// a managed copy, so edits reach the media type only through UpdateMediaType.
			return (VideoInfoHeader)Marshal.PtrToStructure(pmt.formatPtr, typeof(VideoInfoHeader));
		}

		/// <summary>
		///     Helper method of <see cref="BitmapInfoHeader" />; assigns unamanged memory pointed to the video info header as
		///     the DirectShow BitmapInfoHeader.
		/// </summary>
		/// <param name="intPtr">Memory that contains a <see cref="VIDEOINFOHEADER" /> </param>
		/// <returns>DirectShow BitmapInfoHeader structure</returns>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		public static BitmapInfoHeader HEADER(IntPtr intPtr)
		{
			// Makes the same layout assumption as MakeVideoInfoHeader but takes the raw format
			// pointer and returns only the embedded bitmap header.
			return ((VideoInfoHeader)Marshal.PtrToStructure(intPtr, typeof(VideoInfoHeader))).BmiHeader;
		}
	}

	 /// <summary>Supports calling GetNext on an IEnumMediaTypes in a foreach statement.</summary>
    public class MediaTypeEnumerator : IEnumerable<AMMediaType>
    {
        private readonly IEnumMediaTypes _source;

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IEnumMediaTypes.Reset")]
        public MediaTypeEnumerator(IEnumMediaTypes source)
        {
            _source = source;
            // Resetting here makes each new wrapper start at the first item. GetEnumerator does
            // not reset, so a second foreach over the same wrapper continues from where the
            // previous one stopped.
            _source.Reset();
        }

        public IEnumerator<AMMediaType> GetEnumerator()
        {
            // Four bytes receive the ULONG fetched count. The count is never read; the loop relies
            // on Next's return code instead.
            var fetched = Marshal.AllocHGlobal(4);
            var media = new AMMediaType[1];

            try
            {
                // Next returns S_false (1) at the end of the list, which ends the loop, and any
                // failure code ends it too.
                while (_source.Next(1, media, fetched) == 0)
                {
                    yield return media[0];
                }
            }
            finally
            {
                // Runs on normal completion and on early exit from foreach, because foreach
                // disposes the iterator.
                Marshal.FreeHGlobal(fetched);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

	/// <summary>Supports calling GetNext on an IEnumPins in a foreach statement.</summary>
	public class PinEnumerator : IEnumerable<IPin>
	{
		private readonly IEnumPins _source;

		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DirectShowLib.IEnumPins.Reset")]
		public PinEnumerator(IEnumPins source)
		{
			_source = source;
			_source.Reset();
		}

		public IEnumerator<IPin> GetEnumerator()
		{
			var fetched = Marshal.AllocHGlobal(4);
			var pins = new IPin[1];

			try
			{
				// Same contract as the media type loop: only a return of 0 yields an item.
				while (_source.Next(1, pins, fetched) == 0)
				{
					yield return pins[0];
				}
			}
			finally
			{
				Marshal.FreeHGlobal(fetched);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Same one-at-a-time pattern as PinEnumerator, applied to a COM moniker enumeration.
	/// </summary>
	public class MonikerEnumerator : IEnumerable<System.Runtime.InteropServices.ComTypes.IMoniker>
	{
		private readonly System.Runtime.InteropServices.ComTypes.IEnumMoniker _source;

		public MonikerEnumerator(System.Runtime.InteropServices.ComTypes.IEnumMoniker source)
		{
			_source = source;
			// Resetting in the constructor gives the same start-at-first-item behaviour as the
			// other enumerators.
			_source.Reset();
		}

		public IEnumerator<System.Runtime.InteropServices.ComTypes.IMoniker> GetEnumerator()
		{
			var fetched = Marshal.AllocHGlobal(4);
			var pins = new System.Runtime.InteropServices.ComTypes.IMoniker[1];

			try
			{
				while (_source.Next(1, pins, fetched) == 0)
				{
					yield return pins[0];
				}
			}
			finally
			{
				Marshal.FreeHGlobal(fetched);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
