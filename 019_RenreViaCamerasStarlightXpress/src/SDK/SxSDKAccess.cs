/*
 * Wraps the native SxUsb.dll camera library through P/Invoke and adds managed helpers that turn
 * its raw calls into camera workflows. A handle from sxOpen is passed into every later call, and
 * no handle or camera state is kept here. readInfoPack fills an sxInfoPack from the camera's
 * parameter block, model ID and firmware version. makeImage clears the sensor, runs a timed or
 * gated exposure and reads the pixels. makeExposure only clears the sensor and starts the camera
 * timer, and readImage latches and reads whatever charge is present. The six checked wrappers
 * throw CameraException on any zero or negative native result, while the remaining helpers pass
 * native results through unchecked.
 */
using RenreVia.Base;
using Utilities = RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RenreVia.Cameras.StarlightXpress.SDK
{
    /// <summary>
    /// Holds the flag constants and native entry points. The private externs are reached only
    /// through the capitalised wrappers, which check the native return value before handing it
    /// back.
    /// </summary>
    public class SxSDKAccess
    {

        #region ----------- Flags ------------------------

        /// <summary>
        /// A value of zero sets no flag bits. makeImage and makeExposure pass it to SxClearPixels
        /// to request a full clear.
        /// </summary>
        public const ushort CCD_WIPE_ALL = 0x00; // wipe all pixels; used by sxClearPixels only [clear.c]
        public const ushort CCD_FLAGS_FIELD_ODD = 0x01; // read odd fields only [latch.c]
        public const ushort CCD_FLAGS_FIELD_EVEN = 0x02; // read even fields only [latch.c]
        /// <summary>
        /// Equal to CCD_FLAGS_FIELD_ODD | CCD_FLAGS_FIELD_EVEN (0x01 | 0x02). It is the default
        /// field selection in sxExposurePack.flags.
        /// </summary>
        public const ushort CCD_FLAGS_FIELD_BOTH = 0x03; // read odd and even fields [latch.c]
        public const ushort CCD_FLAGS_SPARE2 = 0x04; // currently ignored [latch.c]
        public const ushort CCD_FLAGS_NOWIPE_FRAME = 0x08; // don't wipe the entire frame before exposing image also don't wipe the serial register before exposing   [latch.c]
        public const ushort CCD_FLAGS_SPARE4 = 0x10;  // currently ignored [latch.c]
        public const ushort CCD_FLAGS_TDI = 0x20; //TDI mode [latch.c]
        public const ushort CCD_FLAGS_NOCLEAR_FRAME = 0x40; // don't wipe the entire frame before exposing image, but do wipe the serial register before exposing the image [latch.c]
        public const ushort CCD_FLAGS_NOCLEAR_REGISTER = 0x80; // currently ignored [latch.c]

        /// <summary>
        /// This second group reuses the bit values of the first group (0x1 through 0x80), so a
        /// numeric value alone does not say which group it belongs to. Its meaning depends on the
        /// native call it is passed to.
        /// </summary>
        public const ushort CCD_FLAGS_SPARE8 = 0x1;  // spare - currently unused [pixels.c]
        public const ushort CCD_FLAGS_SPARE9 = 0x2;  // spare - currently unused[pixels.c]
        public const ushort CCD_FLAGS_SPARE10 = 0x4;  // spare - currently unused[pixels.c]
        public const ushort CCD_FLAGS_SPARE11 = 0x8;  // spare - currently unused[pixels.c]
        public const ushort CCD_FLAGS_SPARE12 = 0x10;  // spare - currently unused[pixels.c]
        public const ushort CCD_FLAGS_SHUTTER_MANUAL = 0x20;  // shutter stays in last position [pixels.c]
        public const ushort CCD_FLAGS_SHUTTER_OPEN = 0x40; // shutter is open during exposure [pixels.c]
        public const ushort CCD_FLAGS_SHUTTER_CLOSE = 0x80;  // shutter is closed during exposure [pixels.c]

        #endregion


        #region ------------ Methods that are visible from the DLL  --------------------------------------------

        /// <summary>
        /// The array is marshalled as [Out], so the native side writes handles back into the
        /// caller's array. Those IntPtr values are the sxHandle every other call in this class
        /// expects.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sxOpen([Out] IntPtr[] sxHandle);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sxClose(IntPtr sxHandle);

        /// <summary>
        /// Returns the firmware version packed into 32 bits. readInfoPack splits it into the upper
        /// 16 bits and the lower 16 bits.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint sxGetFirmwareVersion(IntPtr sxHandle);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 sxGetBuildNumber(IntPtr sxHandle);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sxReset(IntPtr sxHandle);


        // drop all accumulated charge on the specified cameras optical area, and the external serial register
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int sxClearPixels(IntPtr sxHandle, UInt16 flags, UInt16 camIndex);


        // Latch pixels to externel serial register, clearing according to flags
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int sxLatchPixels(IntPtr sxHandle, UInt16 flags, UInt16 camIndex,
            UInt16 xoffset, UInt16 yoffset, UInt16 width, UInt16 height, UInt16 xbin, UInt16 ybin);

        /// <summary>
        /// Private. Callers go through SxExposePixels, which throws if the native result is zero or
        /// negative. msec is the exposure length in milliseconds.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int sxExposePixels(IntPtr sxHandle, UInt16 flags, UInt16 camIndex,
            UInt16 xoffset, UInt16 yoffset, UInt16 width, UInt16 height, UInt16 xbin, UInt16 ybin, UInt32 msec);

        /// <summary>
        /// The gated variant takes the same geometry and msec arguments. makeImage selects it when
        /// sxExposurePack.useGated is true.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int sxExposePixelsGated(IntPtr sxHandle, UInt16 flags, UInt16 camIndex,
            UInt16 xoffset, UInt16 yoffset, UInt16 width, UInt16 height, UInt16 xbin, UInt16 ybin, UInt32 msec);

        /// <summary>
        /// Writes count 16-bit samples to the unmanaged buffer at pixels. Every caller in this file
        /// allocates exactly 2 * count bytes for it.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern int sxReadPixels(IntPtr sxHandle, IntPtr pixels, UInt32 count);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sxSetShutter(IntPtr sxHandle, UInt16 state);

        /// <summary>
        /// Takes milliseconds. makeExposure starts an exposure through this call and then polls
        /// sxGetTimer until it returns 0.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxSetTimer(IntPtr sxHandle, UInt32 msec);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxGetTimer(IntPtr sxHandle);

        /// <summary>
        /// Writes a t_sxccd_params block to camInfoPtr. The caller owns that memory and must size
        /// it to Marshal.SizeOf of the struct.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxGetCameraParams(IntPtr sxHandle, UInt16 camIndex, IntPtr camInfoPtr);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxSetSTAR2000(IntPtr sxHandle, byte star2K);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxSetSerialPort(IntPtr sxHandle, UInt16 portIndex, UInt16 property, UInt32 value);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 sxGetSerialPort(IntPtr sxHandle, UInt16 portIndex, UInt16 property);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxWriteSerialPort(IntPtr sxHandle, UInt16 portIndex, UInt16 flush, UInt16 count, IntPtr data);

        /// <summary>
        /// The attribute still applies to the declaration below it; the blank line between them
        /// changes nothing.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]

        internal static extern UInt32 sxReadSerialPort(IntPtr sxHandle, UInt16 portIndex, UInt16 count, IntPtr data);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        static extern ushort sxGetCameraModel(IntPtr sxHandle);

        /// <summary>
        /// The byte[] is marshalled directly, so the caller must supply an array large enough for
        /// count bytes.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 sxReadEEPROM(IntPtr sxHandle, UInt16 address, UInt16 count, byte[] data);

        /// <summary>
        /// Temperatures cross this boundary in tenths of a kelvin. sxUtilities.cooler converts them
        /// to and from degrees Celsius.
        /// </summary>
        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 sxSetCooler(IntPtr sxHandle, byte status, UInt16 SetTemp, out byte RetStatus, out UInt16 RetTemp);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt16 sxGetCoolerTemp(IntPtr sxHandle, out byte RetStatus, out UInt16 RetTemp);

        [DllImport("SxUsb.dll", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 sxGetDLLVersion();

        #endregion

        /// <summary>
        /// Same pattern as the other checked wrappers: call the native function, pass its result,
        /// the current method and the arguments to CheckReadResult, then return the result
        /// unchanged if it was positive.
        /// </summary>
        public static int SxLatchPixels(IntPtr sxHandle, UInt16 flags, UInt16 camIndex,
            UInt16 xoffset, UInt16 yoffset, UInt16 width, UInt16 height, UInt16 xbin, UInt16 ybin)
        {
            int ret = sxLatchPixels(sxHandle, flags, camIndex, xoffset, yoffset, width, height, xbin, ybin);
            // GetCurrentMethod resolves to this wrapper, not to the extern. The exception
            // therefore names SxLatchPixels and carries the argument values that were sent.
            CheckReadResult(ret, System.Reflection.MethodBase.GetCurrentMethod(), new object[] {
                    sxHandle, flags, camIndex, xoffset, yoffset, width, height, xbin, ybin
                });
            return ret;
        }
        public static int SxExposePixels(IntPtr sxHandle, UInt16 flags, UInt16 camIndex,
            UInt16 xoffset, UInt16 yoffset, UInt16 width, UInt16 height, UInt16 xbin, UInt16 ybin, UInt32 msec)
        {
            int ret = sxExposePixels(sxHandle, flags, camIndex, xoffset, yoffset, width, height, xbin, ybin, msec);
            CheckReadResult(ret, System.Reflection.MethodBase.GetCurrentMethod(), new object[] {
                    sxHandle, flags, camIndex, xoffset, yoffset, width, height, xbin, ybin, msec
                });
            return ret;
        }
        public static int SxExposePixelsGated(IntPtr sxHandle, UInt16 flags, UInt16 camIndex,
            UInt16 xoffset, UInt16 yoffset, UInt16 width, UInt16 height, UInt16 xbin, UInt16 ybin, UInt32 msec)
        {
            int ret = sxExposePixelsGated(sxHandle, flags, camIndex, xoffset, yoffset, width, height, xbin, ybin, msec);
            CheckReadResult(ret, System.Reflection.MethodBase.GetCurrentMethod(), new object[] {
                    sxHandle, flags, camIndex, xoffset, yoffset, width, height, xbin, ybin, msec
                });
            return ret;
        }
        public static int SxClearPixels(IntPtr sxHandle, UInt16 flags, UInt16 camIndex)
        {
            int ret = sxClearPixels(sxHandle, flags, camIndex);
            CheckReadResult(ret, System.Reflection.MethodBase.GetCurrentMethod(), new object[] {
                    sxHandle, flags, camIndex
                });
            return ret;
        }
        /// <summary>
        /// The ushort model ID is widened to int. An ID of 0 counts as a failure in CheckReadResult
        /// and throws, so a successful call always returns a positive ID.
        /// </summary>
        public static int SxGetCameraModel(IntPtr sxHandle)
        {
            ushort ret = sxGetCameraModel(sxHandle);
            CheckReadResult(ret, System.Reflection.MethodBase.GetCurrentMethod(), new object[] {
                    sxHandle
                });
            return ret;
        }
        /// <summary>
        /// A zero or negative return from the native read throws. On success the caller's buffer
        /// holds count samples in the camera's raw order.
        /// </summary>
        public static int SxReadPixels(IntPtr sxHandle, IntPtr pixels, uint count)
        {
            int ret = sxReadPixels(sxHandle, pixels, count);
            CheckReadResult(ret, System.Reflection.MethodBase.GetCurrentMethod(), new object[] {
                    sxHandle, pixels, count
                });
            return ret;
        }

        /// <summary>
        /// Only hr &lt;= 0 is an error; any positive value passes through. All six checked wrappers
        /// use this rule, including SxGetCameraModel, which is not a read.
        /// </summary>
        private static void CheckReadResult(int hr, System.Reflection.MethodBase callingMethod, params object[] parameters)
        {
            if (hr <= 0)
            {
                throw new CameraException(hr, callingMethod, parameters);
            }
        }

    }



    /// <summary>
    /// Plain data holder for camera properties. The field initialisers survive only until
    /// readInfoPack overwrites them, and cameraModel and the firmware fields start at 0.
    /// </summary>
    public class sxInfoPack
    {
        // porch, width, height, pixel dimensions, color matrix, bits per pixel
        public int imageWidth = 100; //width;
        public int imageHeight = 100; //height;
        public float pixelWidth;
        public float pixelHeight;
        public int colorMatrix = 1; //color_matrix;
        public byte bitsPerPixel = 16; //bits_per_pixel;
        public string cameraName = "noCamera";
        public bool isInterlaced = false;
        public int blackPixelsAtStart = 1; //hfront_porch;
        public int blackPixelsAtEnd = 1; //hback_porch;
        public int blackLinesAtStart = 1; //vfront_porch;
        public int blackLinesAtEnd = 1; //vback_porch;
        public bool hasStar2K = false;
        public bool hasEEProm = false;
        public bool hasGuider = false;
        public bool hasCooler = false;
        public bool hasShutter = false;
        public int cameraModel;
        public int upperFirmwareVersion;
        public int lowerFirmwareVersion;
        public int buildNumber = 1;
        /// <summary>
        /// Raw return value of sxGetCameraParams. readInfoPack stores it but still decodes the
        /// struct whatever its value.
        /// </summary>
        public int result; // result from readInfoPack() function


        /// <summary>
        /// Builds a four-line summary. A default instance starts with "noCamera(0): 100x100x16" and
        /// ends with "FW: 0.0.1".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format("{0}({1}): {2}x{3}x{4} ",
                this.cameraName, this.cameraModel,
                this.imageWidth, this.imageHeight, this.bitsPerPixel));
            sb.Append(string.Format("ColorMatrix={0}, ", this.colorMatrix));
            sb.Append(this.isInterlaced ? "Interlaced, " : "Not interlaced, ");
            sb.Append(this.hasCooler ? "Cooler, " : "No Cooler, ");
            sb.AppendLine(this.hasShutter ? "Shutter, " : "No Shutter, ");
            sb.AppendLine(string.Format("PixelSize = {0}x{1}", this.pixelWidth, this.pixelHeight));
            sb.AppendLine(string.Format("FW: {0}.{1}.{2}",
                this.upperFirmwareVersion, this.lowerFirmwareVersion, this.buildNumber));
            return sb.ToString();
        }

    }

    /// <summary>
    /// Input to makeImage, readImage and makeExposure. imageWidth, imageHeight and both offsets are
    /// unbinned sensor pixels, and the sample count is derived by integer division by xBin and
    /// yBin. useGuider selects camera index 1 instead of 0.
    /// </summary>
    public class sxExposurePack
    {
        public IntPtr camHandle = IntPtr.Zero;
        public bool useGuider = false;
        public ushort flags = SxSDKAccess.CCD_FLAGS_FIELD_BOTH;
        public ushort imageWidth = 100; 
        public ushort imageHeight = 100;
        public ushort xBin = 1;
        public ushort yBin = 1;
        public ushort xOffset;
        public ushort yOffset;
        /// <summary>
        /// Milliseconds. Passed as msec to the expose calls and as the timer value in makeExposure.
        /// </summary>
        public uint exposureTime = 100; //msecs
        public bool useGated = false;
    }

    /// <summary>
    /// Serves as both request and reply for sxUtilities.cooler. camHandle, coolerON and setPoint go
    /// in; result, coolerState and currentTemperature are filled on return.
    /// </summary>
    public class sxCoolerPack
    {
        public IntPtr camHandle = IntPtr.Zero;
        public bool coolerON = false;
        public bool coolerState = false;
        /// <summary>
        /// Degrees Celsius. cooler converts it to tenths of a kelvin before the native call.
        /// </summary>
        public float setPoint; // in degreesC
        public float currentTemperature = 20.0f;
        public int result;
    }

    /// <summary>
    /// Maps numeric model IDs to display names. A few IDs are given as literals because sxModels
    /// has no constant for them.
    /// </summary>
    public class sxModelLookup
    {
        /// <summary>
        /// The collection initializer calls Add, so a duplicate key throws when the type
        /// initialises, and every lookup then fails with TypeInitializationException. The current
        /// keys are all distinct once sxModels constants are resolved, for example H9C = 9 + 128 =
        /// 137.
        /// </summary>
        static readonly Dictionary<int, string> _dict = new Dictionary<int, string>
            {
              { sxModels.H5,   "H5"},     
              { sxModels.H9,   "H9"},     
              { sxModels.H16,  "H16"},
              { sxModels.H18,  "H18"},
              { sxModels.COST, "CoStar"},    
              { sxModels.SS9,  "SuperStar-M"},    
              { sxModels.BR694,"BR694"},
              { 33, "SX56"},
              { sxModels.H35,  "H35"},    
              { sxModels.H36,  "H36"},    
              { 39, "CoStar"},
              { 40, "H814"},
              { 42, "SX50"},
              { sxModels.LS9,  "Dont Know"},
              { sxModels.SS9C, "SuperStar-C"},    
              { sxModels.H825, "H825"},    
              { sxModels.USM,  "UltraStar-M"},
              { sxModels.MX5,  "MX5"},    
              { sxModels.LX1,  "LodeStar"},    
              { sxModels.MX7,  "MX7"},
              { sxModels.MX9,  "MX9"},
              { sxModels.H674, "H674"},
              { sxModels.H694, "H694"},
              { sxModels.H290, "H290"},
              { sxModels.M25C, "M25C"},
              { sxModels.M26C, "M26C"},
              { sxModels.MX5C, "MX5C"},    
              { sxModels.H5C,  "H5C"},     
              { sxModels.H9C,  "H9C"},     
              { 165,  "SX46C"},     
              { 168, "H814C"},
              { 170, "SX50C"},
              { sxModels.H674C, "H674C"},
              { sxModels.H694C, "H694C"},
              { sxModels.H825C, "H825C"},
              { sxModels.USC,  "UltraStar-C"},
              { sxModels.MX7C, "MX7C"},
              { sxModels.MX8C, "MX8C"},
            };

        /// <summary>
        /// Never returns null. An ID not in the table is formatted in hex, so 43 yields "Unknown
        /// Model with ID=0x2B".
        /// </summary>
        public static string LookupModelName(int modelNum)
        {
            if (!_dict.ContainsKey(modelNum))
            {
                return string.Format("Unknown Model with ID=0x{0:X}", modelNum);
            }
            return _dict[modelNum];
        }
    }

    /// <summary>
    /// Colour variants are mostly written as the mono ID plus ColourBit (128), for example MX7C =
    /// 71 + 128 = 199. Others, such as H674C = 182, are given directly and do not follow that sum.
    /// </summary>
    public class sxModels // Defines for camera model ID
    {
        public const int H5 = 5;
        public const int H5C = 5 + ColourBit;
        public const int H9 = 9;
        public const int H9C = 9 + ColourBit;
        public const int H16 = 16;
        public const int H18 = 18;
        public const int H35 = 35;
        public const int H36 = 36;
        public const int H674 = 86;
        public const int H674C = 182;
        public const int H694 = 87;
        public const int H694C = 183;
        public const int H290 = 88;
        public const int MX5 = 69;
        public const int MX5C = 132;
        public const int LX1 = 70;
        public const int MX7 = 71;
        public const int MX7C = 71 + ColourBit;
        public const int MX8C = 72 + ColourBit;
        public const int MX9 = 73;
        public const int M25C = 89;
        public const int M26C = 90;
        public const int LS9 = 57;
        public const int SS9 = 25;
        public const int SS9C = 58;
        public const int COST = 23;
        public const int BR694 = 32;
        public const int H825 = 59;
        public const int H825C = 59 + ColourBit;
        public const int USM = 60;
        public const int USC = 60 + ColourBit;
        /// <summary>
        /// Tested by readInfoPack to decide interlacing. It is set in IDs 64–127 and in some colour
        /// IDs such as 199, but not in MX5C (132 = 0x84), which is why readInfoPack checks MX5C
        /// separately.
        /// </summary>
        public const int MxBit = 0x40;
        public const int ColourBit = 0x80;
    }

    /// <summary>
    /// Static query helpers, plus one instance property for the managed assembly version.
    /// </summary>
    public class sxInfo
    {

        /// <summary>
        /// Reads the version of the managed assembly that contains sxInfo from its file on disk.
        /// The native library's version comes from getUsbVersion instead.
        /// </summary>
        public string dllVersion
        {
            get
            {
                string runningLocation = Assembly.GetAssembly(this.GetType()).Location;
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(runningLocation);
                return assemblyName.Version.ToString();
            }
        }
        public static uint getUsbVersion()
        {
            return SxSDKAccess.sxGetDLLVersion();
        }

        /// <summary>
        /// Flow: read the parameter block into unmanaged memory and decode it, map its fields and
        /// capability bits, ask for the model ID and name, derive interlacing, then read firmware
        /// and, for new enough firmware, the build number.
        /// </summary>
        public static sxInfoPack readInfoPack(IntPtr camHandle)
        {
            sxInfoPack info = new sxInfoPack();


            t_sxccd_params ccdParams = new t_sxccd_params();
            // The buffer is sized from the managed struct layout. The finally block frees it even
            // if the native call or PtrToStructure throws.
            IntPtr camInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(ccdParams));
            try
            {
                info.result = (int)SxSDKAccess.sxGetCameraParams(camHandle, 0, camInfoPtr);
                // Decoding happens whatever info.result holds; the mapped fields reflect whatever
                // bytes the native call left in the buffer.
                ccdParams = (t_sxccd_params)Marshal.PtrToStructure(camInfoPtr, typeof(t_sxccd_params));
            }
            finally
            {
                Marshal.FreeHGlobal(camInfoPtr);
            }
            info.imageWidth = ccdParams.width;
            info.imageHeight = ccdParams.height;
            info.pixelHeight = ccdParams.pix_height;
            info.pixelWidth = ccdParams.pix_width;
            info.colorMatrix = ccdParams.color_matrix;
            info.bitsPerPixel = ccdParams.bits_per_pixel;
            info.blackPixelsAtStart = ccdParams.hfront_porch;
            info.blackPixelsAtEnd = ccdParams.hback_porch;
            info.blackLinesAtStart = ccdParams.vfront_porch;
            info.blackLinesAtEnd = ccdParams.vback_porch;
            // extra_caps bits: 1 Star2000, 4 EEPROM, 8 guider, 16 cooler, 32 shutter. For example,
            // extra_caps = 0x18 sets only hasGuider and hasCooler, and bit 2 is not read.
            info.hasStar2K = (ccdParams.extra_caps & 1) > 0;
            info.hasEEProm = (ccdParams.extra_caps & 4) > 0;
            info.hasGuider = (ccdParams.extra_caps & 8) > 0;
            info.hasCooler = (ccdParams.extra_caps & 16) > 0;
            info.hasShutter = (ccdParams.extra_caps & 32) > 0;
            // Throws CameraException if the model ID is 0 or less, so a camera that reports no
            // model aborts readInfoPack at this point.
            info.cameraModel = SxSDKAccess.SxGetCameraModel(camHandle);
            info.cameraName = sxModelLookup.LookupModelName(info.cameraModel);

            // Interlaced means the ID has MxBit (0x40) set, or is MX5C, but is neither M25C nor
            // LX1. MX7 (71 = 0x47) gives true; M25C (89) has the bit set but is excluded, and H5
            // (5) gives false.
            if ((info.cameraModel & sxModels.MxBit) > 0 || info.cameraModel == sxModels.MX5C)
            {
                if ((info.cameraModel != sxModels.M25C) && (info.cameraModel != sxModels.LX1))
                {
                    info.isInterlaced = true;
                }
                else
                {
                    info.isInterlaced = false;
                }
            }
            else
            {
                info.isInterlaced = false;
            }
            info.buildNumber = 0;
            // The version packs major and minor into halves. For example, 0x00010010 gives upper 1
            // and lower 16.
            int ret = (int)SxSDKAccess.sxGetFirmwareVersion(camHandle);
            info.upperFirmwareVersion = ret >> 16;
            info.lowerFirmwareVersion = ret & 0xFFFF;
            // Both parts are compared on their own, so version 1.16 qualifies while 2.5 does not
            // (5 < 16), and buildNumber then stays 0.
            if ((info.upperFirmwareVersion >= 1) && (info.lowerFirmwareVersion >= 16))
            {
                info.buildNumber = SxSDKAccess.sxGetBuildNumber(camHandle);
            }

            return info;
        }
    }

    

    public class sxImage
    {
        /// <summary>
        /// Reads numberOfPixels raw samples without clearing or exposing first. pixelBuffer must
        /// hold at least numberOfPixels entries, or BlockCopy throws.
        /// </summary>
        public static int getPixels(IntPtr camHandle, int numberOfPixels, ushort[] pixelBuffer)
        {
            int ret;
            // Marshal.Copy has an overload for short[] but none for ushort[], so samples land in a
            // short array first. numberOfPixels = 0 makes pxBuffer[0] throw
            // IndexOutOfRangeException.
            short[] pxBuffer = new short[numberOfPixels];

            IntPtr bufPointer = Marshal.AllocHGlobal(Marshal.SizeOf(pxBuffer[0]) * numberOfPixels);
            try
            {
                // Read back the pixels in one long line
                // Will be corrected later
                ret = SxSDKAccess.SxReadPixels(camHandle, bufPointer, (uint)numberOfPixels);
                Marshal.Copy(bufPointer, pxBuffer, 0, numberOfPixels);
                // BlockCopy counts bytes, hence 2 per sample. It copies bits unchanged, so a raw
                // short of -1 becomes 65535 in the ushort buffer.
                Buffer.BlockCopy(pxBuffer, 0, pixelBuffer, 0, numberOfPixels * 2);
            }
            finally
            {
                Marshal.FreeHGlobal(bufPointer);
            }
            return ret;
        }

        /// <summary>
        /// Runs a full capture in order: clear, timed or gated expose, read, then reorder samples
        /// for M25C. Each wrapper throws on failure, so the returned value is the SxReadPixels
        /// result.
        /// </summary>
        public static int makeImage(sxExposurePack exposureInfo, ushort[] pixelBuffer)
        {
            int ret;
            // Binned sample count, using integer division. For 1392x1040 at 2x2 binning this is
            // 696 * 520 = 361920. A width of 101 at xBin 2 gives 50 columns.
            int noPixels = (exposureInfo.imageWidth / exposureInfo.xBin) * (exposureInfo.imageHeight / exposureInfo.yBin);
            int i = 0;
            int j = 0;
            int temp = 0;
            int halfWidth = 0;
            int nowV = 0;
            int k = 0;

            // Get Camera Model
            ushort model = (ushort)SxSDKAccess.SxGetCameraModel(exposureInfo.camHandle);

            //Check for interlaced Cameras
            ushort scale = 1;
            // With scale fixed at 1, these equal the pack's own values narrowed to ushort. They
            // are what the native calls receive.
            ushort scaledWidth = (ushort)(exposureInfo.imageWidth * scale);
            ushort scaledHeight = (ushort)(exposureInfo.imageHeight / scale);
            ushort scaleX = (ushort)(exposureInfo.xOffset * scale);
            ushort scaleY = (ushort)(exposureInfo.yOffset / scale);

            // Half of the binned row width. With an odd binned width such as 5, halfWidth is 2 and
            // the last sample of each row keeps the order it was read in.
            halfWidth = (scaledWidth / exposureInfo.xBin) / 2;


            // Clear Pixels
            ret = SxSDKAccess.SxClearPixels(exposureInfo.camHandle, SxSDKAccess.CCD_WIPE_ALL, (ushort)(exposureInfo.useGuider ? 1 : 0));

            // Expose Pixels
            if (!exposureInfo.useGated)
            {
                // Offsets, width and height are passed unbinned, and the native call applies xBin
                // and yBin. The camera index is 1 for the guider and 0 otherwise.
                ret = SxSDKAccess.SxExposePixels(exposureInfo.camHandle, exposureInfo.flags,
                    (ushort)(exposureInfo.useGuider ? 1 : 0), scaleX, scaleY,
                    scaledWidth, scaledHeight, exposureInfo.xBin, exposureInfo.yBin, exposureInfo.exposureTime);
            }
            else
            {
                ret = SxSDKAccess.SxExposePixelsGated(exposureInfo.camHandle, exposureInfo.flags,
                    (ushort)(exposureInfo.useGuider ? 1 : 0), scaleX, scaleY,
                    scaledWidth, scaledHeight, exposureInfo.xBin, exposureInfo.yBin, exposureInfo.exposureTime);
            }


            // Read image data back
            short[] pxBuffer = new short[noPixels];

            // One 16-bit slot for each binned sample, matching the count passed to SxReadPixels.
            IntPtr bufPointer = Marshal.AllocHGlobal(Marshal.SizeOf(pxBuffer[0]) * noPixels);
            try
            {
                // Read back the pixels in one long line
                // Will be corrected later
                ret = SxSDKAccess.SxReadPixels(exposureInfo.camHandle, bufPointer, (uint)noPixels);
                Marshal.Copy(bufPointer, pxBuffer, 0, noPixels);
                Buffer.BlockCopy(pxBuffer, 0, pixelBuffer, 0, noPixels * 2);


                // Any failure in the reorder (for example, a pixelBuffer shorter than noPixels)
                // logs the geometry. It then rethrows with a bare throw, so the original stack
                // trace is kept.
                try
                {
                    // Correct the pixel ordering for interlaced cameras
                    if (model == sxModels.M25C)
                    {
                        // The reorder writes into pixelBuffer while reading the read-out order, so
                        // it needs an unmodified copy to read from.
                        ushort[] pxBufferIntMod = new ushort[noPixels];
                        for (k = 0; k < noPixels; k++)
                        {
                            pxBufferIntMod[k] = pixelBuffer[k];
                        }

                        // M25C rows arrive with the two half-rows interleaved. Even-indexed
                        // samples go to the left half and odd-indexed samples to the right. For
                        // example, a width-4 row a b c d becomes a c b d. The loop uses the
                        // binned row width and row count.
                        for (j = 0; j < scaledHeight / exposureInfo.yBin; j++)
                        {
                            // temp is the first output index of row j, and i walks the same row of
                            // the copy two samples per step.
                            temp = j * (scaledWidth / exposureInfo.xBin);
                            i = temp;
                            // With a row a b c d e f (halfWidth 3), the steps write a→0 b→3, c→1
                            // d→4, e→2 f→5, giving a c e b d f.
                            for (nowV = 0; nowV < halfWidth; nowV++)
                            {
                                pixelBuffer[temp] = pxBufferIntMod[i];
                                i++;
                                pixelBuffer[temp + halfWidth] = pxBufferIntMod[i];
                                i++;
                                temp++;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Utilities.Logger.Info(String.Format("PixelsInImage: {0}", noPixels));
                    Utilities.Logger.Info(String.Format("{0}x{1} , {2},{3}, scale={4}, finishedWidth={5}",
                        scaledWidth, scaledHeight, scaleX, scaleY, scale, halfWidth));
                    Utilities.Logger.Info(String.Format("binning: {0}x{1}", exposureInfo.xBin, exposureInfo.yBin));
                    throw;
                }


            }
            finally
            {
                Marshal.FreeHGlobal(bufPointer);
            }
            return ret;
        }

        /// <summary>
        /// Has no exposure step of its own. It clears with CCD_FLAGS_NOWIPE_FRAME, latches the
        /// region described by the pack, reads it, and applies the same M25C reorder as makeImage.
        /// The charge it reads out is whatever the sensor holds, for example after makeExposure's
        /// timer has run.
        /// </summary>
        public static int readImage(sxExposurePack exposureInfo, ushort[] pixelBuffer)
        {
            int ret = 0;
            int noPixels = (exposureInfo.imageWidth / exposureInfo.xBin) * (exposureInfo.imageHeight / exposureInfo.yBin);
            int i = 0;
            int j = 0;
            int temp = 0;
            int halfWidth = 0;
            int nowV = 0;
            int k = 0;

            // Get Camera Model
            ushort model = (ushort)SxSDKAccess.SxGetCameraModel(exposureInfo.camHandle);

            //Check for interlaced Cameras
            ushort scale = 1;
            ushort scaledWidth = (ushort)(exposureInfo.imageWidth * scale);
            ushort scaledHeight = (ushort)(exposureInfo.imageHeight / scale);
            ushort scaleX = (ushort)(exposureInfo.xOffset * scale);
            ushort scaleY = (ushort)(exposureInfo.yOffset / scale);
            halfWidth = (scaledWidth / exposureInfo.xBin) / 2;

            
            // Passes the no-wipe flag (0x08) rather than CCD_WIPE_ALL, so the charge gathered on
            // the sensor is left in place for the latch that follows.
            ret = SxSDKAccess.SxClearPixels(exposureInfo.camHandle, SxSDKAccess.CCD_FLAGS_NOWIPE_FRAME,
                (ushort)(exposureInfo.useGuider ? 1 : 0));

            // exposureInfo.flags carries the field selection (default 0x03, both fields) into the
            // latch, using the same unbinned geometry as makeImage.
            ret = SxSDKAccess.SxLatchPixels(exposureInfo.camHandle, exposureInfo.flags,
                (ushort)(exposureInfo.useGuider ? 1 : 0), scaleX, scaleY,
                scaledWidth, scaledHeight, exposureInfo.xBin, exposureInfo.yBin);

            // Read image data back
            short[] pxBuffer = new short[noPixels];

            IntPtr bufPointer = Marshal.AllocHGlobal(Marshal.SizeOf(pxBuffer[0]) * noPixels);
            try
            {

                // Overwrites ret again; the method returns this read result, and earlier failures
                // would already have thrown.
                ret = SxSDKAccess.SxReadPixels(exposureInfo.camHandle, bufPointer, (uint)noPixels);
                Marshal.Copy(bufPointer, pxBuffer, 0, noPixels);
                Buffer.BlockCopy(pxBuffer, 0, pixelBuffer, 0, noPixels * 2);

                // Correct the pixel ordering for interlaced cameras
                if (model == sxModels.M25C)
                {
                    // Unmodified copy of the read-out order, needed because the loop below
                    // rewrites pixelBuffer in place.
                    ushort[] pxBufferIntMod = new ushort[noPixels];
                    for (k = 0; k < noPixels; k++)
                    {
                        pxBufferIntMod[k] = pixelBuffer[k];
                    }

                    // Same half-row de-interleave as makeImage, but without the logging wrapper,
                    // so an exception propagates directly.
                    for (j = 0; j < scaledHeight / exposureInfo.yBin; j++)
                    {
                        temp = j * (scaledWidth / exposureInfo.xBin);
                        i = temp;
                        for (nowV = 0; nowV < halfWidth; nowV++)
                        {
                            pixelBuffer[temp] = pxBufferIntMod[i];
                            i++;
                            pixelBuffer[temp + halfWidth] = pxBufferIntMod[i];
                            i++;
                            temp++;
                        }
                    }
                }


            }
            finally
            {
                Marshal.FreeHGlobal(bufPointer);
            }
            return ret;
        }

        /// <summary>
        /// Clears the sensor and starts the camera's millisecond timer, and reads no pixels. The
        /// return is the SxClearPixels result; setTimer's return value is discarded.
        /// </summary>
        public static int makeExposure(sxExposurePack exposureInfo, bool waitForExposureCompleted)
        {
            int ret = 0;

            // Clear Pixels
            ret = SxSDKAccess.SxClearPixels(exposureInfo.camHandle, SxSDKAccess.CCD_WIPE_ALL,
                (ushort)(exposureInfo.useGuider ? 1 : 0));

            // start the exposure timer
            sxUtilities.setTimer(exposureInfo.camHandle, exposureInfo.exposureTime);
            // If false, the method returns as soon as the timer is started, and the caller decides
            // when the exposure has ended before reading out.
            if (waitForExposureCompleted)
            {
                // wait for time out indication
                while (sxUtilities.getTimer(exposureInfo.camHandle) > 0)
                {
                    // Polls until the camera reports 0 remaining. Thread.Sleep(1) can sleep longer
                    // than 1 ms depending on the system timer resolution.
                    System.Threading.Thread.Sleep(1);
                }
            }

            return ret;
        }
    }

    public class sxSerialPort
    {
        /// <summary>
        /// Allocates unmanaged memory the size of serialBuffer, asks the native side for
        /// numberOfChars bytes, and copies back the whole buffer length. numberOfChars must not
        /// exceed serialBuffer.Length, and an empty buffer throws at serialBuffer[0].
        /// </summary>
        public static uint receiveSerialData(IntPtr camHandle, int camIndex, ushort portIndex, ushort numberOfChars, ref byte[] serialBuffer)
        {
            uint ret = 0;
            IntPtr bufPointer = Marshal.AllocHGlobal(Marshal.SizeOf(serialBuffer[0]) * serialBuffer.Length);
            try
            {
                ret = SxSDKAccess.sxReadSerialPort(camHandle, portIndex, numberOfChars, bufPointer);
                Marshal.Copy(bufPointer, serialBuffer, 0, serialBuffer.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(bufPointer);
            }
            return ret;
        }

        /// <summary>
        /// Copies only the first numberOfChars bytes to unmanaged memory before the write.
        /// Marshal.Copy throws if numberOfChars exceeds sendBuffer.Length, and an empty buffer
        /// throws at sendBuffer[0].
        /// </summary>
        public static uint sendSerialData(IntPtr camHandle, int camIndex, ushort portIndex, ushort flush, ushort numberOfChars, ref byte[] sendBuffer)
        {
            uint ret = 0;
            IntPtr bufPointer = Marshal.AllocHGlobal(Marshal.SizeOf(sendBuffer[0]) * sendBuffer.Length);
            try
            {
                Marshal.Copy(sendBuffer, 0, bufPointer, numberOfChars);
                ret = SxSDKAccess.sxWriteSerialPort(camHandle, portIndex, flush, numberOfChars, bufPointer);
            }
            finally
            {
                Marshal.FreeHGlobal(bufPointer);
            }
            return ret;
        }
    }

    /// <summary>
    /// Thin wrappers over the externs. None of them goes through CheckReadResult, so native
    /// failures appear only in return values, or not at all where the return is discarded.
    /// </summary>
    public class sxUtilities
    {
        public static void resetCamera(IntPtr camHandle)
        {
            SxSDKAccess.sxReset(camHandle);
        }
        public static int setGuiderPort(IntPtr camHandle, byte portValue)
        {
            return (int)SxSDKAccess.sxSetSTAR2000(camHandle, portValue);
        }
        /// <summary>
        /// The shutter state sent is 0 here and 1 in closeShutter.
        /// </summary>
        public static int openShutter(IntPtr camHandle)
        {
            return SxSDKAccess.sxSetShutter(camHandle, 0);
        }
        public static int closeShutter(IntPtr camHandle)
        {
            return SxSDKAccess.sxSetShutter(camHandle, 1);
        }
        /// <summary>
        /// Sends the on/off state and set point, then overwrites status with the value the camera
        /// returns. For setPoint -10°C, setTemp = (263 * 10) = 2630, and a returned 2630 converts
        /// back to -10.0.
        /// </summary>
        public static sxCoolerPack cooler(sxCoolerPack coolerInfo)
        {
            ushort RetTemp = 0;
            // Converting to UInt16 truncates toward zero, so -10.25°C gives 2627.5 and sends 2627.
            UInt16 setTemp = (UInt16)((coolerInfo.setPoint + 273.0) * 10.0);
            byte status = 0;
            if (coolerInfo.coolerON)
            {
                status = 1;
            }
            coolerInfo.result = SxSDKAccess.sxSetCooler(
                coolerInfo.camHandle,
                status,  // cooler status 1=on, 0=off, 2=nochange
                setTemp, // cooler set temp
                out status,  // cooler status
                out RetTemp); // cooler current tmperature
            coolerInfo.coolerState = status > 0;
            // RetTemp is promoted to int before the subtraction, so readings below 2730 produce
            // negative Celsius values instead of wrapping.
            coolerInfo.currentTemperature = (float)((RetTemp - 2730)/(10.0));
            return coolerInfo;
        }
        /// <summary>
        /// Uses the same tenths-of-a-kelvin conversion as cooler and ignores the returned status.
        /// </summary>
        public static float coolerTemp(IntPtr camHandle)
        {
            ushort RetTemp = 0;
            byte stat = 0;
            SxSDKAccess.sxGetCoolerTemp(camHandle, out stat, out RetTemp);
            return (float)((RetTemp - 2730)/(10.0));
        }

        /// <summary>
        /// Reads the same native values as coolerTemp and reports any non-zero status as on.
        /// </summary>
        public static bool isCoolerOn(IntPtr camHandle)
        {
            ushort RetTemp = 0;
            byte stat = 0;
            SxSDKAccess.sxGetCoolerTemp(camHandle, out stat, out RetTemp);
            return stat != 0;
        }

        // The timer has a resolution of 1.0ms 
        public static int setTimer(IntPtr camHandle, uint time)
        {
            // The uint timer result is cast to int, and makeExposure discards it.
            return (int)SxSDKAccess.sxSetTimer(camHandle, time);
        }
        /// <summary>
        /// makeExposure treats a return of 0 as the end of the exposure.
        /// </summary>
        public static uint getTimer(IntPtr camHandle)
        {
            return SxSDKAccess.sxGetTimer(camHandle);
        }
    }

    public class SxException : Exception
    {

    }

}
