using System;

namespace AlvaRa.ASISDK
{
	/// <summary>
	/// A failed call into the native ASI library, with the error code it answered.
	/// </summary>
	public class ASICameraException : Exception
	{
		public ASICameraDll.ErrorCode ErrorCode { get; private set; }

		public ASICameraException(ASICameraDll.ErrorCode errorCode)
			: base("ASI camera error: " + errorCode)
		{
			ErrorCode = errorCode;
		}
	}
}
