/*
 * Declares three format choices and matches them by type identity to the GMFBridgeLib enum for COM
 * interop; the members take the values 0, 1 and 2 in order.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace GMFBridgeLib
{
	/// <summary>
	/// Enumerations eFormatType
	/// </summary>
	[TypeIdentifier("5ce27ac5-940c-4199-8746-01fe1f12a12e", "GMFBridgeLib.eFormatType")]
	public enum eFormatType
	{
		eUncompressed,
		eMuxInputs,
		eAny,
	}
}
