/*
 * Holds four integer gain and offset values, laid out sequentially for native interop.
 */
namespace AlvaRa.ASISDK
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public struct GainOffsetInfo
	{
		public int Offset_HighestDR;

		public int Offset_UnityGain;

		public int Gain_Lowest_RN;

		public int Offset_Lowest_RN;
	}
}
