/*
 * Maps the native ASICamera2 C API onto .NET. Each extern binds one exported function by its entry
 * point with the Cdecl convention, and the enums and structs mirror the native types so the
 * marshaller can copy them across. Camera and CameraControl call these externs with a camera id
 * and pass each returned ErrorCode to Check, which turns any answer other than Success into an
 * ASICameraException. Camera ids come from GetCameraProperty, which is called by index; every
 * other function takes the id. The enums cross as plain ints, so their member order fixes their
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace AlvaRa.ASISDK
{
	/// <summary>
	/// P/Invoke declarations for ZWO's native ASICamera2 library, and its enums and structures.
	/// </summary>
	public static class ASICameraDll
	{
		/// <summary>
		/// The native library is loaded by this name on the first extern call; if it cannot be
		/// found, that call throws DllNotFoundException.
		/// </summary>
		private const string DllName = "ASICamera2.dll";

		/// <summary>
		/// Members are numbered from Success = 0 upward in declaration order, and the native int
		/// return maps straight onto them, so inserting or reordering a member would misname every
		/// later code.
		/// </summary>
		public enum ErrorCode
		{
			Success = 0,
			ErrorInvalidIndex,
			ErrorInvalidID,
			ErrorInvalidControlType,
			ErrorCameraClosed,
			ErrorCameraRemoved,
			ErrorInvalidPath,
			ErrorInvalidFileformat,
			ErrorInvalidSize,
			ErrorInvalidImgtype,
			ErrorOutOfBoundary,
			ErrorTimeout,
			ErrorInvalidSequence,
			ErrorBufferTooSmall,
			ErrorVideoModeActive,
			ErrorExposureInProgress,
			ErrorGeneralError,
			ErrorEnd
		}

		public enum BayerPattern
		{
			BayerRG = 0,
			BayerBG,
			BayerGR,
			BayerGB
		}

		/// <summary>
		/// IMG_END = -1 marks the end of the used entries in CameraInfo.SupportedVideoFormat, and
		/// Camera.SupportedImageTypes stops reading there.
		/// </summary>
		public enum ImageType
		{
			IMG_RAW8 = 0,
			IMG_RGB24,
			IMG_RAW16,
			IMG_Y8,
			IMG_END = -1
		}

		public enum GuideDirections
		{
			guideNorth = 0,
			guideSouth,
			guideEast,
			guideWest
		}

		/// <summary>
		/// Passed by value to Get/SetControlValue and read back in ControlCaps.ControlType; the
		/// member order is the number the native side sees, so Gain is 0 and Fan is 19.
		/// </summary>
		public enum ControlType
		{
			Gain = 0,
			Exposure,
			Gamma,
			WhiteBalanceRed,
			WhiteBalanceBlue,
			Brightness,
			BandwidthOverload,
			Overclock,
			Temperature,
			Flip,
			AutoExpMaxGain,
			AutoExpMaxExp,
			AutoExpTargetBrightness,
			HardwareBin,
			HighSpeedMode,
			CoolerPowerPerc,
			TargetTemp,
			CoolerOn,
			MonoBin,
			Fan
		}

		public enum ExposureStatus
		{
			ExpIdle = 0,
			ExpWorking,
			ExpSuccess,
			ExpFailed
		}

		/// <summary>
		/// Sequential layout copies the fields in declaration order, so this struct must keep the
		/// native field order and sizes, with the fixed arrays and strings inlined at the given
		/// lengths. Flags such as IsColorCam are ints where nonzero means yes, which is how Camera
		/// reads them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct CameraInfo
		{
			/// <summary>
			/// Read from a fixed inline buffer of 64 ANSI characters; the marshaller ends the
			/// string at the first null byte.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string Name;
			public int CameraID;
			public int MaxHeight;
			public int MaxWidth;
			public int IsColorCam;
			public BayerPattern BayerPattern;
			/// <summary>
			/// 16 inline ints; Camera.SupportedBinFactors reads them only up to the first 0.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public int[] SupportedBins;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public ImageType[] SupportedVideoFormat;
			public double PixelSize;
			public int MechanicalShutter;
			public int ST4Port;
			public int IsCoolerCam;
			public int IsUSB3Host;
			public int IsUSB3Camera;
			public float ElecPerADU;
			public int BitDepth;
			public int IsTriggerCam;
			/// <summary>
			/// Reserved bytes that keep the struct at its full native size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] Unused;
		}

		/// <summary>
		/// Laid out like CameraInfo: sequential, with the 64- and 128-character text fields and the
		/// 32 trailing bytes inlined; CameraControl copies the fields it keeps into its own
		/// properties.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct ControlCaps
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string Name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string Description;
			public int MaxValue;
			public int MinValue;
			public int DefaultValue;
			public int IsAutoSupported;
			public int IsWritable;
			public ControlType ControlType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] Unused;
		}

		/// <summary>
		/// Returns the count itself, not an ErrorCode; indexes valid for GetCameraProperty run from
		/// 0 to this count minus 1.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ASIGetNumOfConnectedCameras", CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetNumOfConnectedCameras();

		/// <summary>
		/// Takes an index, not an id; the CameraInfo.CameraID it fills in is the id every other
		/// function here expects.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ASIGetCameraProperty", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetCameraProperty(out CameraInfo info, int cameraIndex);

		[DllImport(DllName, EntryPoint = "ASIOpenCamera", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode OpenCamera(int cameraId);

		[DllImport(DllName, EntryPoint = "ASIInitCamera", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode InitCamera(int cameraId);

		[DllImport(DllName, EntryPoint = "ASICloseCamera", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode CloseCamera(int cameraId);

		[DllImport(DllName, EntryPoint = "ASIGetNumOfControls", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetNumOfControls(int cameraId, out int count);

		[DllImport(DllName, EntryPoint = "ASIGetControlCaps", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetControlCaps(int cameraId, int controlIndex, out ControlCaps caps);

		[DllImport(DllName, EntryPoint = "ASIGetControlValue", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetControlValue(int cameraId, ControlType controlType, out int value, out int isAuto);

		[DllImport(DllName, EntryPoint = "ASISetControlValue", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode SetControlValue(int cameraId, ControlType controlType, int value, int isAuto);

		[DllImport(DllName, EntryPoint = "ASISetROIFormat", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode SetROIFormat(int cameraId, int width, int height, int bin, ImageType imageType);

		[DllImport(DllName, EntryPoint = "ASIGetROIFormat", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetROIFormat(int cameraId, out int width, out int height, out int bin, out ImageType imageType);

		[DllImport(DllName, EntryPoint = "ASISetStartPos", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode SetStartPos(int cameraId, int startX, int startY);

		[DllImport(DllName, EntryPoint = "ASIGetStartPos", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetStartPos(int cameraId, out int startX, out int startY);

		[DllImport(DllName, EntryPoint = "ASIGetDroppedFrames", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetDroppedFrames(int cameraId, out int droppedFrames);

		[DllImport(DllName, EntryPoint = "ASIStartVideoCapture", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode StartVideoCapture(int cameraId);

		[DllImport(DllName, EntryPoint = "ASIStopVideoCapture", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode StopVideoCapture(int cameraId);

		/// <summary>
		/// Copies one frame into an unmanaged buffer of bufferSize bytes that the caller owns.
		/// waitMs bounds the wait, and ErrorTimeout means no frame came in time, which
		/// Camera.GetVideoData reports as false instead of throwing.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ASIGetVideoData", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetVideoData(int cameraId, IntPtr buffer, int bufferSize, int waitMs);

		[DllImport(DllName, EntryPoint = "ASIPulseGuideOn", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode PulseGuideOn(int cameraId, GuideDirections direction);

		[DllImport(DllName, EntryPoint = "ASIPulseGuideOff", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode PulseGuideOff(int cameraId, GuideDirections direction);

		/// <summary>
		/// isDark crosses as an int, 1 for true and 0 for false, as Camera.StartExposure converts
		/// it.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ASIStartExposure", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode StartExposure(int cameraId, int isDark);

		[DllImport(DllName, EntryPoint = "ASIStopExposure", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode StopExposure(int cameraId);

		[DllImport(DllName, EntryPoint = "ASIGetExpStatus", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetExpStatus(int cameraId, out ExposureStatus status);

		[DllImport(DllName, EntryPoint = "ASIGetDataAfterExp", CallingConvention = CallingConvention.Cdecl)]
		public static extern ErrorCode GetDataAfterExp(int cameraId, IntPtr buffer, int bufferSize);

		/// <summary>
		/// Throws an ASICameraException for any answer other than Success.
		/// </summary>
		internal static void Check(ErrorCode errorCode)
		{
			// Timeouts count as errors here too; Camera's data methods test for ErrorTimeout
			// before calling this.
			if (errorCode != ErrorCode.Success)
			{
				throw new ASICameraException(errorCode);
			}
		}
	}
}
