/*
 * Display strings naming each camera provider family, and an enum of threshold modes numbered 0 to
 * 4.
 */
using System.Drawing.Imaging;

namespace RenreVia.Base
{
	public static class ProviderDescriptions
	{
		/// <summary>
		/// These are compile-time constants, so assemblies that use them embed the text and must be
		/// rebuilt when a value changes.
		/// </summary>
		public const string SVBony = "SVBony Cameras";
		public const string Skeleton = "Skeleton Cameras";
		public const string TestCameras = "Test Cameras";
		public const string ZWO = "ZWO ASI Cameras";
		public const string Pelrolia = "Pelrolia Cameras";
		public const string BaslerAlternate = "Basler Cameras";
		public const string Dorrovan = "Dorrovan/Imaging Source Cameras";
		public const string BriroBex = "briroBex Cameras";
		public const string QHY = "QHY Cameras";
		public const string PointGrey = "PointGrey Cameras";
		/// <summary>
		/// DS3 and DirectShow hold the same text, so comparing a description string cannot tell
		/// them apart.
		/// </summary>
		public const string DS3 = "DirectShow Cameras";
		public const string DirectShow = "DirectShow Cameras";
		public const string Virtual = "Virtual Cameras";
		public const string ASCOM = "ASCOM Cameras";
		public const string SX = "StarlightXpress Cameras";
		public const string Moravian = "Moravian Instruments Cameras";
		public const string Atik = "Atik Cameras";
		public const string P1 = "Player One Cameras";
		public const string AstCamPan = "AstCamPan Cameras";
		public const string AstroAsis = "Astroasis Cameras";
	}

	/// <summary>
	/// Explicit values 0 to 4, covering binary, inverted binary, truncate, to-zero and inverted
	/// to-zero.
	/// </summary>
	public enum ThresholdType
	{
		THRESH_BINARY = 0,
		THRESH_BINARY_INV = 1,
		THRESH_TRUNC = 2,
		THRESH_TOZERO = 3,
		THRESH_TOZERO_INV = 4,
	}
}
