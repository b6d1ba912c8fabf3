/*
 * Declares a COM interop filter wheel interface, identified by its Guid for type equivalence, with
 * each member bound to a fixed dispatch ID.
 */
using System;
using System.Runtime.InteropServices;
using ASCOM;

namespace ASCOM.Interface
{

    [ComImport]
	[Guid("756FD725-A6E2-436F-8C7A-67E358622027")]
    [TypeIdentifier]
	public interface IFilterWheel {

		[DispId(401)]
		void SetupDialog();

		[DispId(101)]
		bool Connected{get;set;}

		[DispId(102)]
		int[] FocusOffsets{get;}

		[DispId(103)]
		short Position{get;set;}

		[DispId(104)]
		string[] Names{get;}

	}
}
