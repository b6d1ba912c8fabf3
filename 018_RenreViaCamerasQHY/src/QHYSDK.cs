/*
 * Wraps the native qhyccd.dll camera library for managed code: NativeMethods holds the P/Invoke
 * declarations, QHYSDK's static members find and open cameras, and Camera owns one open device
 * handle. The static constructor initializes the SDK resource before QHYSDK's own static members
 * are first used. A typical path runs from NumberOfCameras, which scans for devices, to
 * GetCameraId, which turns an index into an id string, to OpenCamera, which opens that id as a
 * Camera. Camera methods pass their Handle to the native calls, and many send the returned status
 * through CheckResult, which throws CameraException for any negative code. Dispose closes the
 * device and zeroes Handle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using RenreVia.Base.Utilities;
using RenreVia.Base;

namespace RenreVia.Cameras.QHY
{
    /// <summary>
    /// Static entry point for the SDK. Because it has a static constructor, the SDK resource is
    /// initialized before NumberOfCameras, GetCameraId, OpenCamera or CheckResult first run.
    /// </summary>
    static class QHYSDK
    {
        /// <summary>
        /// P/Invoke bindings to qhyccd.dll, all using StdCall. Native integer status returns are
        /// mapped straight onto ErrorCodes or DeviceTypes, so a value with no named member still
        /// arrives as its number. StringBuilder arguments are output buffers that the caller must
        /// size before the call; the wrappers below use 256 or 64 characters.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes InitQHYCCDResource();

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes ReleaseQHYCCDResource();

            /// <summary>
            /// Returns a plain int rather than ErrorCodes because a non-negative result is a device
            /// count and a negative one is an error code. NumberOfCameras tells the two apart.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern int ScanQHYCCD();

            /// <summary>
            /// The id buffer is filled by the native side. GetCameraId gives it a capacity of 256
            /// characters.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDId(uint index, StringBuilder id);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDModel(string id, StringBuilder model);

            /// <summary>
            /// Returns the device handle directly instead of a status code. The Camera constructor
            /// treats small values near zero as error codes rather than handles.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern IntPtr OpenQHYCCD(string id);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes CloseQHYCCD(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes InitQHYCCD(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes IsQHYCCDControlAvailable(IntPtr handle, QHYSDK.CONTROL_ID controlId);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDParam(IntPtr handle, QHYSDK.CONTROL_ID controlId, double value);

            /// <summary>
            /// Returns the value itself with no status code, so GetControl cannot tell an error
            /// from a genuine reading.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern double GetQHYCCDParam(IntPtr handle, QHYSDK.CONTROL_ID controlId);

            /// <summary>
            /// The three out values are a control's lower bound, upper bound and increment.
            /// GetControlMinMaxStep packs them into a tuple in that order.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDParamMinMaxStep(IntPtr handle, QHYSDK.CONTROL_ID controlId, out Double min, out Double max, out Double step);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDResolution(IntPtr handle, uint x, uint y, uint xsize, uint ysize);

            /// <summary>
            /// The int result is the frame buffer length that GetFrameSize passes through
            /// unchanged.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern int GetQHYCCDMemLength(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes ExpQHYCCDSingleFrame(IntPtr handle);

            /// <summary>
            /// Width, height, bits per pixel and channel count are passed by ref, so the native
            /// side can write the frame's real format back. The image is written into the
            /// caller-owned buffer at imgdata.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDSingleFrame(IntPtr handle, ref uint w, ref uint h, ref uint bpp, ref uint channels, IntPtr imgdata);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes CancelQHYCCDExposing(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes CancelQHYCCDExposingAndReadout(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes BeginQHYCCDLive(IntPtr handle);

            /// <summary>
            /// Same in/out shape as GetQHYCCDSingleFrame, but used for frames taken during live
            /// mode.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDLiveFrame(IntPtr handle, ref uint w, ref uint h, ref uint bpp, ref uint channels, IntPtr imgdata);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes StopQHYCCDLive(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDBinMode(IntPtr handle, uint wbin, uint hbin);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDBitsMode(IntPtr handle, uint bits);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes ControlQHYCCDTemp(IntPtr handle, double targettemp);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes ControlQHYCCDGuide(IntPtr handle, UInt32 direction, UInt16 duration);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SendOrder2QHYCCDCFW(IntPtr handle, string order, UInt32 length);

            /// <summary>
            /// The status text is written into the StringBuilder. FilterWheelPosition reads only
            /// its first character.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDCFWStatus(IntPtr handle, StringBuilder status);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes IsQHYCCDCFWPlugged(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDTrigerMode(IntPtr handle, UInt32 trigerMode);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void Bits16ToBits8(IntPtr h, IntPtr inputData16, IntPtr outputData8, UInt32 imageX, UInt32 imageY, UInt16 b, UInt16 w);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void HistInfo192x130(IntPtr h, Int32 ux, Int32 uy, IntPtr inBuf, IntPtr outBuf);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void CalibrateQHYCCDOverScan(IntPtr h, IntPtr inbuf, IntPtr outbuf, UInt32 ImgW, UInt32 ImgH, UInt32 OSStartX, UInt32 OSStartY, UInt32 OSSizeX, UInt32 OSSizeY);

            /// <summary>
            /// One call yields chip size, image size, pixel size and bit depth. GetImageFormat,
            /// GetChipSize and GetPixelSize each make this call and keep different outputs.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDChipInfo(IntPtr h, out double chipw, out double chiph, out UInt32 imagew, out UInt32 imageh, out double pixelw, out double pixelh, out UInt32 bpp);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDOverScanArea(IntPtr h, out UInt32 startX, out UInt32 startY, out UInt32 sizeX, out UInt32 sizeY);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDEffectiveArea(IntPtr h, out UInt32 startX, out UInt32 startY, out UInt32 sizeX, out UInt32 sizeY);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDFocusSetting(IntPtr h, UInt32 focusCenterX, UInt32 focusCenterY);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern UInt32 GetQHYCCDExposureRemaining(IntPtr h);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDFWVersion(IntPtr h, IntPtr buf);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDInterCamSerialParam(IntPtr h, UInt32 opt);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDInterCamSerialTX(IntPtr h, string buf, UInt32 length);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDInterCamSerialRX(IntPtr h, string buf);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDInterCamOledOnOff(IntPtr handle, Byte onoff);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDInterCamOledBrightness(IntPtr handle, Byte brightness);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SendFourLine2QHYCCDInterCamOled(IntPtr handle, string messagetemp, string messageinfo, string messagetime, string messagemode);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SendTwoLine2QHYCCDInterCamOled(IntPtr handle, string messageTop, string messageBottom);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SendOneLine2QHYCCDInterCamOled(IntPtr handle, string messageTop);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDCameraStatus(IntPtr h, IntPtr buf);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDShutterStatus(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes ControlQHYCCDShutter(IntPtr handle, Byte status);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDStreamMode(IntPtr handle, Byte mode);

            /// <summary>
            /// Unlike every other declaration here, this one marshals strings as Unicode, so the
            /// file name is passed as a wide-character string.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            public static extern bool FFmpegInitAVI(string fileName, uint width, uint height, uint bpp, uint fps, QHYSDK.CodecID codeId);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void FFmpegFreeAVI();

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void FFmpegWriteToFrame(IntPtr data, uint frameCount, uint frameIndex);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDHumidity(IntPtr handle, out double hd);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDI2CTwoWrite(IntPtr handle, ushort addr, ushort value);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDI2CTwoRead(IntPtr handle, ushort addr);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern double GetQHYCCDReadingProgress(IntPtr handle);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void SetQHYCCDLogLevel(Byte logLevel);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes TestQHYCCDPIDParas(IntPtr h, double p, double i, double d);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDTrigerFunction(IntPtr h, bool value);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes DownloadFX3FirmWare(UInt16 vid, UInt16 pid, string imgpath);

            /// <summary>
            /// Returns a DeviceTypes value directly, with no separate status code.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.DeviceTypes GetQHYCCDType(IntPtr h);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDDebayerOnOff(IntPtr h, bool onoff);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDGPSVCOXFreq(IntPtr handle, UInt16 i);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDGPSLedCalMode(IntPtr handle, Byte i);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void SetQHYCCDGPSLedCal(IntPtr handle, UInt32 pos, Byte width);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void SetQHYCCDGPSPOSA(IntPtr handle, Byte is_slave, UInt32 pos, Byte width);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void SetQHYCCDGPSPOSB(IntPtr handle, Byte is_slave, UInt32 pos, Byte width);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDGPSMasterSlave(IntPtr handle, Byte i);

            /// <summary>
            /// Returns nothing, so EnterGPSSlaveMode cannot check whether these parameters were
            /// accepted. Only the mode switch after it is checked.
            /// </summary>
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void SetQHYCCDGPSSlaveModeParameter(IntPtr handle, UInt32 target_sec, UInt32 target_us, UInt32 deltaT_sec, UInt32 deltaT_us, UInt32 expTime);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDReadUSB_SYNC(IntPtr handle, Byte usbep, UInt32 length, IntPtr data, UInt32 timeout);

            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes QHYCCDLibusbBulkTransfer(IntPtr pDevHandle, Byte endpoint, IntPtr data, UInt32 length, ref Int32 transferred, UInt32 timeout);

            // Return : version from yyyy,mm,dd,sub
            [DllImport("qhyccd.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDSDKVersion(ref uint year, ref uint month, ref uint day, ref uint subday);

            /// <summary>
            /// The count returned here sets the range of mode numbers that the read-mode calls
            /// below accept.
            /// </summary>
            [DllImport("qhyccd.dll",  CallingConvention = CallingConvention.StdCall, CharSet=CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDNumberOfReadModes(IntPtr handle, out uint numModes);
            
            // Function: Get read mode resolution
            // Argument 1: camera handle
            // Argument 2: read mode number , from 0 to QHYCCD_READMEODE_COUNT – 1
            // Argument 3: width of read mode
            // Argument 4: height of read mode
            [DllImport("qhyccd.dll",  CallingConvention = CallingConvention.StdCall, CharSet=CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDReadModeResolution(IntPtr handle, uint modeNumber, out uint width, out uint height);
            
            // Function: Get read mode name
            // Argument 1: camera handle
            // Argument 2: read mode number , from 0 to QHYCCD_READMEODE_COUNT – 1
            // Argument 3: name of read mode
            [DllImport("qhyccd.dll",  CallingConvention = CallingConvention.StdCall, CharSet=CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDReadModeName(IntPtr handle, uint modeNumber, StringBuilder name);

            // Function: Set read mode
            // Argument 1: camera handle
            // Argument 2: read mode number , from 0 to QHYCCD_READMEODE_COUNT – 1
            [DllImport("qhyccd.dll",  CallingConvention = CallingConvention.StdCall, CharSet=CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes SetQHYCCDReadMode(IntPtr handle, uint modeNumber);

            // Function: Get current read mode
            // Argument 1: camera handle
            // Argument 2: return kind of read mode
            [DllImport("qhyccd.dll",  CallingConvention = CallingConvention.StdCall, CharSet=CharSet.Ansi)]
            public static extern QHYSDK.ErrorCodes GetQHYCCDReadMode(IntPtr handle, out uint modeNumber);
        }

        /// <summary>
        /// Runs once, before QHYSDK's own static members are first used. A failed initialization is
        /// only logged, not thrown, so later calls still go through to the native library.
        /// </summary>
        static QHYSDK()
        {
            if (NativeMethods.InitQHYCCDResource() != ErrorCodes.QHYCCD_SUCCESS)
            {
                Logger.Error("Failed to Initialize QHY CCD SDK");
            }
        }

		/// <summary>
		/// Rescans on every read instead of caching, so each access reflects the devices attached
		/// at that moment.
		/// </summary>
		public static int NumberOfCameras
        {
            get
            {
                int result = NativeMethods.ScanQHYCCD();
                // QHYCCD_ERROR_NO_DEVICE (-2) is treated as an empty bus rather than an error. A
                // scan that finds no cameras reads as 0 instead of throwing.
                if (result == (int)ErrorCodes.QHYCCD_ERROR_NO_DEVICE)
                {
                    return 0;
                }
                else if (result < 0)
                {
                    CheckResult((ErrorCodes)result, MethodBase.GetCurrentMethod());
                }
                // Reached only with a non-negative count.
                return result;
            }
        }

        /// <summary>
        /// The index is cast to uint without a range check. A negative index such as -1 becomes
        /// 4294967295 before it reaches the native call. Any negative status throws, with the index
        /// included in the exception's parameters.
        /// </summary>
        public static string GetCameraId(int i)
        {
            StringBuilder sb = new StringBuilder(256);
            CheckResult(NativeMethods.GetQHYCCDId((uint)i, sb), MethodBase.GetCurrentMethod(), i);
            return sb.ToString();
        }

        /// <summary>
        /// Opening happens inside the Camera constructor. The returned object owns the native
        /// handle, and the caller must Dispose it to close the device.
        /// </summary>
        public static Camera OpenCamera(string id)
        {
            return new Camera(id);
        }

        /// <summary>
        /// Control identifiers passed as the control argument to the IsQHYCCDControlAvailable,
        /// SetQHYCCDParam, GetQHYCCDParam and GetQHYCCDParamMinMaxStep calls. The explicit values
        /// are what crosses the native boundary, so they must not be renumbered.
        /// DumpControlAvailability iterates over every member.
        /// </summary>
        public enum CONTROL_ID
        {
            CONTROL_BRIGHTNESS = 0,
            CONTROL_CONTRAST = 1,
            CONTROL_WBR = 2,
            CONTROL_WBB = 3,
            CONTROL_WBG = 4,
            CONTROL_GAMMA = 5,
            CONTROL_GAIN = 6,
            CONTROL_OFFSET = 7,
            CONTROL_EXPOSURE = 8,
            CONTROL_SPEED = 9,
            CONTROL_TRANSFERBIT = 10,
            CONTROL_CHANNELS = 11,
            CONTROL_USBTRAFFIC = 12,
            CONTROL_ROWNOISERE = 13,
            CONTROL_CURTEMP = 14,
            CONTROL_CURPWM = 15,
            CONTROL_MANULPWM = 16,
            CONTROL_CFWPORT = 17,
            CONTROL_COOLER = 18,
            CONTROL_ST4PORT = 19,
            /// <summary>
            /// Besides availability, the result of querying this control is what BayerID
            /// reinterprets as a BAYER_ID.
            /// </summary>
            CAM_COLOR = 20,
            CAM_BIN1X1MODE = 21,
            CAM_BIN2X2MODE = 22,
            CAM_BIN3X3MODE = 23,
            CAM_BIN4X4MODE = 24,
            CAM_MECHANICALSHUTTER = 25,
            CAM_TRIGER_INTERFACE = 26,
            CAM_TECOVERPROTECT_INTERFACE = 27,
            CAM_SINGNALCLAMP_INTERFACE = 28,
            CAM_FINETONE_INTERFACE = 29,
            CAM_SHUTTERMOTORHEATING_INTERFACE = 30,
            CAM_CALIBRATEFPN_INTERFACE = 31,
            CAM_CHIPTEMPERATURESENSOR_INTERFACE = 32,
            CAM_USBREADOUTSLOWEST_INTERFACE = 33,
            CAM_8BITS = 34,
            CAM_16BITS = 35,
            CAM_GPS = 36,
            CAM_IGNOREOVERSCAN_INTERFACE = 37,
            QHYCCD_3A_AUTOBALANCE = 38,
            QHYCCD_3A_AUTOEXPOSURE = 39,
            QHYCCD_3A_AUTOFOCUS = 40,
            CONTROL_AMPV = 41,
            CONTROL_VCAM = 42,
            CAM_VIEW_MODE = 43,
            CONTROL_CFWSLOTSNUM = 44,
            IS_EXPOSING_DONE = 45,
            ScreenStretchB = 46,
            ScreenStretchW = 47,
            CONTROL_DDR = 48,
            CAM_LIGHT_PERFORMANCE_MODE = 49,
            CAM_QHY5II_GUIDE_MODE = 50,
            DDR_BUFFER_CAPACITY = 51,
            DDR_BUFFER_READ_THRESHOLD = 52,
            DefaultGain = 53,
            DefaultOffset = 54,
            OutputDataActualBits = 55,
            OutputDataAlignment = 56,
        }

        /// <summary>
        /// Status values shared by the native calls. CheckResult treats only negative members as
        /// failures. Non-negative members, including QHYCCD_SUCCESS and the positive values from
        /// QHYCCD_NOTCOOL to QHYCCD_QGIGAE, all pass as success.
        /// </summary>
        public enum ErrorCodes
        {
            QHYCCD_QGIGAE = 7,
            QHYCCD_USBSYNC = 6,
            QHYCCD_USBASYNC = 5,
            QHYCCD_COLOR = 4,
            QHYCCD_MONO = 3,
            QHYCCD_COOL = 2,
            QHYCCD_NOTCOOL = 1,
            QHYCCD_SUCCESS = 0,
            QHYCCD_ERROR = -1,
            /// <summary>
            /// NumberOfCameras compares ScanQHYCCD's raw int result against this value to report
            /// zero cameras.
            /// </summary>
            QHYCCD_ERROR_NO_DEVICE = -2,
            /// <summary>
            /// IsControlAvailable maps this value to false without throwing.
            /// </summary>
            QHYCCD_ERROR_NOTSUPPORT = -3,
            QHYCCD_ERROR_SETPARAMS = -4,
            QHYCCD_ERROR_GETPARAMS = -5,
            QHYCCD_ERROR_EXPOSING = -6,
            QHYCCD_ERROR_EXPFAILED = -7,
            QHYCCD_ERROR_GETTINGDATA = -8,
            QHYCCD_ERROR_GETTINGFAILED = -9,
            QHYCCD_ERROR_INITCAMERA = -10,
            QHYCCD_ERROR_RELEASERESOURCE = -11,
            QHYCCD_ERROR_INITRESOURCE = -12,
            QHYCCD_ERROR_INDEX = -13,
            /// <summary>
            /// The Camera constructor substitutes this code when OpenQHYCCD returns a zero handle.
            /// </summary>
            QHYCCD_ERROR_OPENCAM = -14,
            QHYCCD_ERROR_INITCLASS = -15,
            QHYCCD_ERROR_RESOLUTION = -16,
            QHYCCD_ERROR_USBTRAFFIC = -17,
            QHYCCD_ERROR_SETSPEED = -18,
            QHYCCD_ERROR_SETEXPOSE = -19,
            QHYCCD_ERROR_SETGAIN = -20,
            QHYCCD_ERROR_SETRED = -21,
            QHYCCD_ERROR_SETBLUE = -22,
            QHYCCD_ERROR_EVTCMOS = -23,
            QHYCCD_ERROR_EVTUSB = -24,
            QHYCCD_ERROR_BINMODE = -25
        }

        /// <summary>
        /// Value 0 means a monochrome sensor. Values 1 to 4 name the colour order of the sensor's
        /// Bayer filter. BayerID produces this type by a plain cast.
        /// </summary>
        public enum BAYER_ID
        {
            MONO = 0,
            BAYER_GB = 1,
            BAYER_GR = 2,
            BAYER_BG = 3,
            BAYER_RG = 4
        }

        /// <summary>
        /// Codec selector passed to FFmpegInitAVI.
        /// </summary>
        public enum CodecID
        {
            NONE_CODEC = 0,
            H261_CODEC = 1
        }

        /// <summary>
        /// Device model codes returned by GetQHYCCDType. Values are not in numeric order; for
        /// example QHY4040 (4056) is listed before QHY294 (4054). Because UNKNOWN_TYPE shares 4999
        /// with QHY5IIIEND, ToString on 4999 may give either name.
        /// </summary>
        public enum DeviceTypes
        {
            UNKNOWN = -1,
            IMG0S = 1000,
            IMG0H = 1001,
            IMG0L = 1002,
            IMG0X = 1003,
            IMG1S = 1004,
            IMG2S = 1005,
            IMG1E = 1006,
            QHY5 = 2001,
            QHY5II = 3001,
            QHY5LII_M = 3002,
            QHY5LII_C = 3003,
            QHY5TII = 3004,
            QHY5RII = 3005,
            QHY5PII = 3006,
            QHY5VII = 3007,
            QHY5HII = 3008,
            MINICAM5S_M = 3009,
            MINICAM5S_C = 3010,
            QHY5PII_C = 3011,
            QHY5RII_M = 3012,
            MINICAM5F_M = 3013,
            QHY5PII_M = 3014,
            QHY5TII_C = 3015,
            POLEMASTER = 3016,
            QHY5IIEND = 3999,
            QHY5III174 = 4000,
            QHY5III174M = 4001,
            QHY5III174C = 4002,
            QHY174 = 4003,
            QHY174M = 4004,
            QHY174C = 4005,
            QHY5III178 = 4006,
            QHY5III178C = 4007,
            QHY5III178M = 4008,
            QHY178 = 4009,
            QHY178M = 4010,
            QHY178C = 4011,
            QHY5III185 = 4012,
            QHY5III185C = 4013,
            QHY5III185M = 4014,
            QHY185 = 4015,
            QHY185M = 4016,
            QHY185C = 4017,
            QHY5III224 = 4018,
            QHY5III224C = 4019,
            QHY5III224M = 4020,
            QHY224 = 4021,
            QHY224M = 4022,
            QHY224C = 4023,
            QHY5III290 = 4024,
            QHY5III290C = 4025,
            QHY5III290M = 4026,
            QHY290 = 4027,
            QHY290M = 4028,
            QHY290C = 4029,
            QHY5III236 = 4030,
            QHY5III236C = 4031,
            QHY5III236M = 4032,
            QHY236 = 4033,
            QHY236M = 4034,
            QHY236C = 4035,
            QHY5IIIG400M = 4036,
            QHY163 = 4037,
            QHY163M = 4038,
            QHY163C = 4039,
            QHY165 = 4040,
            QHY165C = 4041,
            QHY367 = 4042,
            QHY367C = 4043,
            QHY183 = 4044,
            QHY183C = 4045,
            QHY5IIICOMMON = 4046,
            QHY247 = 4047,
            QHY247C = 4048,
            MINICAM6F = 4049,
            QHY168 = 4050,
            QHY168C = 4051,
            QHY128 = 4052,
            QHY128C = 4053,
            QHY4040 = 4056,
            QHY294 = 4054,
            QHY5IIIEND = 4999,
            QHY90A = 900,
            QHY16200A = 901,
            QHY814A = 903,
            QHY695A = 916,
            QHY16803 = 906,
            QHY09000 = 930,
            QHY16 = 16,
            QHY6 = 60,
            QHY7 = 70,
            QHY2PRO = 221,
            IMG2P = 220,
            QHY8 = 400,
            QHY8PRO = 453,
            QHY16000 = 361,
            QHY12 = 613,
            IC8300 = 890,
            QHY9S = 892,
            QHY10 = 893,
            QHY8L = 891,
            QHY11 = 894,
            QHY21 = 895,
            QHY22 = 896,
            QHY23 = 897,
            QHY15 = 898,
            QHY27 = 899,
            QHY28 = 902,
            QHY9T = 905,
            QHY29 = 907,
            SOLAR1600 = 908,
            QHY15G = 9000,
            SOLAR800G = 9001,
            A0340G = 9003,
            QHY08050G = 9004,
            QHY694G = 9005,
            QHY27G = 9006,
            QHY23G = 9007,
            QHY16000G = 9008,
            QHY160002AD = 9009,
            QHY814G = 9010,
            QHY45GX = 9011,
            QHY10_FOCUS = 9012,
            QHY50GX = 9013,
            // The USB3 (QHY5III-generation) range, which can stream live at more than 8 bits
            CAMERA_PRO_SERIES = QHY5III174,
            /// <summary>
            /// Alias for QHY5IIIEND. A comparison with UNKNOWN_TYPE is the same as a comparison
            /// with 4999.
            /// </summary>
            UNKNOWN_TYPE = QHY5IIIEND
        }

        /// <summary>
        /// One open camera. Handle is set by the constructor, used by every instance member, and
        /// zeroed by Dispose. No member checks for a zeroed Handle before calling native code.
        /// </summary>
        public class Camera : IDisposable
        {
            private readonly string _id;

            /// <summary>
            /// The private setter lets only the constructor and Dispose change the handle.
            /// </summary>
            public IntPtr Handle { get; private set; }

            /// <summary>
            /// Opens the device, validates the returned handle, then logs which controls the camera
            /// supports. The id is normally one returned by GetCameraId.
            /// </summary>
            public Camera(string id)
            {
                _id = id;
                Handle = NativeMethods.OpenQHYCCD(id);
                // Converts to Int64 so the handle can be tested as a signed number. Error codes
                // come back through the same return as real pointers.
                var h = Handle.ToInt64();
                Logger.Info($"Opening QHY Camera {_id}, result was {h}");
                // Values from -31 to 31 are treated as status codes rather than pointers. A
                // negative value such as -14 is cast to ErrorCodes and makes CheckResult throw
                // QHYCCD_ERROR_OPENCAM, so no Camera is constructed.
                if (h > -32 && h < 32)
                {
                    // A value of 1 to 31 casts to a non-negative code, which CheckResult lets
                    // through, so the constructor carries on with that value as the handle. A
                    // value of 0 is a null handle and is reported as QHYCCD_ERROR_OPENCAM.
                    CheckResult(h == 0 ? ErrorCodes.QHYCCD_ERROR_OPENCAM : (ErrorCodes)(int)h, MethodBase.GetCurrentMethod(), id);
                }

                // Runs on every construction and makes one native query per CONTROL_ID member, 57
                // queries in all.
                DumpControlAvailability();
            }

            /// <summary>
            /// Reinterprets the CAM_COLOR availability result as a BAYER_ID instead of testing it
            /// for success. A result of 3 reads as BAYER_BG, 0 as MONO, and QHYCCD_ERROR_NOTSUPPORT
            /// (-3) gives an unnamed value of -3.
            /// </summary>
            public BAYER_ID BayerID => (BAYER_ID) NativeMethods.IsQHYCCDControlAvailable(Handle, CONTROL_ID.CAM_COLOR);

            /// <summary>
            /// Writes one log line per CONTROL_ID, using IsControlAvailable, so unsupported
            /// controls are logged as false without throwing.
            /// </summary>
            public void DumpControlAvailability()
            {
                foreach (var control in Enum.GetValues(typeof(CONTROL_ID)).OfType<CONTROL_ID>())
                {
                    Logger.Info($"{control} implemented : {IsControlAvailable(control)}");
                }
            }

            /// <summary>
            /// The slave-mode timing parameters are sent first, and the master/slave switch is set
            /// to 1 afterwards, so the camera enters slave mode with those parameters already in
            /// place. Only the switch's result is checked, and the 1 is included in the exception's
            /// parameters.
            /// </summary>
            public void EnterGPSSlaveMode(uint targetSec, uint targetUSec, uint intervalSec, uint intervalUSec, uint exposureMs)
            {
                NativeMethods.SetQHYCCDGPSSlaveModeParameter(Handle, targetSec, targetUSec, intervalSec, intervalUSec, exposureMs);
                CheckResult(NativeMethods.SetQHYCCDGPSMasterSlave(Handle, 1), MethodBase.GetCurrentMethod(), 1);
            }

            /// <summary>
            /// Sets the same switch back to 0. Any negative result throws.
            /// </summary>
            public void ExitGPSSlaveMode()
            {
                CheckResult(NativeMethods.SetQHYCCDGPSMasterSlave(Handle, 0), MethodBase.GetCurrentMethod(), 0);
            }

            /// <summary>
            /// If CloseQHYCCD fails, CheckResult throws before Handle is cleared, so the object
            /// keeps its old handle. After a successful close, Handle is IntPtr.Zero.
            /// </summary>
            public void Dispose()
            {
                CheckResult(NativeMethods.CloseQHYCCD(Handle), MethodBase.GetCurrentMethod());
                Handle = IntPtr.Zero;
            }

            /// <summary>
            /// Returns the bounds as Item1 = minimum, Item2 = maximum, Item3 = step. The native
            /// status is not checked, so this never throws.
            /// </summary>
            public Tuple<double, double, double> GetControlMinMaxStep(QHYSDK.CONTROL_ID control)
            {
                double min, max, step;
                NativeMethods.GetQHYCCDParamMinMaxStep(Handle, control, out min, out max, out step);
                return Tuple.Create(min, max, step);
            }

            /// <summary>
            /// Only QHYCCD_SUCCESS counts as available. QHYCCD_ERROR_NOTSUPPORT and every other
            /// code, including positive ones, give false, and this method never throws.
            /// </summary>
            public bool IsControlAvailable(CONTROL_ID control)
            {
                switch (NativeMethods.IsQHYCCDControlAvailable(Handle, control))
                {
                    default:
                        return false;
                    case ErrorCodes.QHYCCD_ERROR_NOTSUPPORT:
                        return false;
                    case ErrorCodes.QHYCCD_SUCCESS:
                        return true;
                }
            }

            /// <summary>
            /// The control and value are included in the exception's parameters, so a rejected
            /// setting can be identified from the exception alone.
            /// </summary>
            public void SetControl(QHYSDK.CONTROL_ID control, double value)
            {
                CheckResult(NativeMethods.SetQHYCCDParam(Handle, control, value), MethodBase.GetCurrentMethod(), control, value);
            }

            /// <summary>
            /// Passes the native double through unchanged, with no status check and no exception.
            /// </summary>
            public double GetControl(QHYSDK.CONTROL_ID control)
            {
                return NativeMethods.GetQHYCCDParam(Handle, control);
            }

            public void StopLive()
            {
                CheckResult(NativeMethods.StopQHYCCDLive(Handle), MethodBase.GetCurrentMethod());
            }

            public void BeginQHYCCDLive()
            {
                CheckResult(NativeMethods.BeginQHYCCDLive(Handle), MethodBase.GetCurrentMethod());
            }

            /// <summary>
            /// Reports failure as false instead of throwing, so a caller can poll repeatedly until
            /// a live frame is ready. Any code other than QHYCCD_SUCCESS gives false. On success,
            /// the ref arguments hold the format the native side wrote back.
            /// </summary>
            public bool GetQHYCCDLiveFrame(ref uint width, ref uint height, ref uint bits, ref uint planes, IntPtr buffer)
            {
                var e = NativeMethods.GetQHYCCDLiveFrame(Handle, ref width, ref height, ref bits, ref planes, buffer);
                return e == ErrorCodes.QHYCCD_SUCCESS;
            }

            /// <summary>
            /// Signed arguments are cast to uint without a check. A negative x, such as -1, reaches
            /// the SDK as 4294967295.
            /// </summary>
            public void SetResolution(int x, int y, int width, int height)
            {
                CheckResult(NativeMethods.SetQHYCCDResolution(Handle, (uint)x, (uint)y, (uint)width, (uint)height), MethodBase.GetCurrentMethod(), x, y, width, height);
            }

            /// <summary>
            /// The overscan start coordinates are read and discarded. Only width and height are
            /// returned, each cast from uint to int.
            /// </summary>
            public Size GetOverscanSize()
            {
                uint startx, starty, width, height;
                CheckResult(NativeMethods.GetQHYCCDOverScanArea(Handle, out startx, out starty, out width, out height), MethodBase.GetCurrentMethod());
                return new Size((int)width, (int)height);
            }

            /// <summary>
            /// Same shape as GetOverscanSize, but for the effective imaging area, and it likewise
            /// drops the start offsets.
            /// </summary>
            public Size GetEffectiveSize()
            {
                uint startx, starty, width, height;
                CheckResult(NativeMethods.GetQHYCCDEffectiveArea(Handle, out startx, out starty, out width, out height), MethodBase.GetCurrentMethod());
                return new Size((int)width, (int)height);
            }

            /// <summary>
            /// Width, height and bits per pixel come from the chip info. Channels is always set to
            /// 1, whatever the sensor reports elsewhere. The physical chip and pixel dimensions are
            /// discarded.
            /// </summary>
            public void GetImageFormat(out uint width, out uint height, out uint bpp, out uint channels)
            {
                channels = 1;
                double pixelw, pixelh, chipw, chiph;
                CheckResult(NativeMethods.GetQHYCCDChipInfo(Handle, out chipw, out chiph, out width, out height, out pixelw, out pixelh, out bpp), MethodBase.GetCurrentMethod());
            }

            /// <summary>
            /// Returns the physical chip width and height from the same chip-info call, narrowed
            /// from double to float.
            /// </summary>
            public SizeF GetChipSize()
            {
                uint width, height, bpp;
                double pixelw, pixelh, chipw, chiph;
                CheckResult(NativeMethods.GetQHYCCDChipInfo(Handle, out chipw, out chiph, out width, out height, out pixelw, out pixelh, out bpp), MethodBase.GetCurrentMethod());
                return new SizeF((float)chipw, (float)chiph);
            }

            /// <summary>
            /// Returns the physical pixel width and height from the chip-info call, narrowed to
            /// float.
            /// </summary>
            public SizeF GetPixelSize()
            {
                uint width, height, bpp;
                double pixelw, pixelh, chipw, chiph;
                CheckResult(NativeMethods.GetQHYCCDChipInfo(Handle, out chipw, out chiph, out width, out height, out pixelw, out pixelh, out bpp), MethodBase.GetCurrentMethod());
                return new SizeF((float)pixelw, (float)pixelh);
            }

            /// <summary>
            /// The bool becomes mode byte 1 for true and 0 for false.
            /// </summary>
            public void SetStreamMode(bool stream)
            {
                CheckResult(NativeMethods.SetQHYCCDStreamMode(Handle, (byte)(stream ? 1 : 0)), MethodBase.GetCurrentMethod(), stream);
            }

            /// <summary>
            /// The bool is sent as byte 1 or 0. The result is checked, so a negative status throws.
            /// </summary>
            public void SetGPSCalibrationLED(bool on)
            {
                CheckResult(NativeMethods.SetQHYCCDGPSLedCalMode(Handle, (byte)(on ? 1 : 0)), MethodBase.GetCurrentMethod(), on);
            }

            /// <summary>
            /// Always passes 0 for the is_slave argument. The width is cast to byte, so in an
            /// unchecked context 300 becomes 44. Neither this call nor SetGPSCalibEnd returns a
            /// status, so nothing is checked.
            /// </summary>
            public void SetGPSCalibStart(uint offset, int width)
            {
                NativeMethods.SetQHYCCDGPSPOSA(Handle, 0, offset, (byte)width);
            }

            /// <summary>
            /// Counterpart of SetGPSCalibStart using the second position call, with the same fixed
            /// is_slave of 0 and the same byte truncation of width.
            /// </summary>
            public void SetGPSCalibEnd(uint offset, int width)
            {
                NativeMethods.SetQHYCCDGPSPOSB(Handle, 0, offset, (byte)width);
            }

            /// <summary>
            /// Runs InitQHYCCD on the already-open handle. A negative status throws.
            /// </summary>
            public void Init()
            {
                CheckResult(NativeMethods.InitQHYCCD(Handle), MethodBase.GetCurrentMethod());
            }

            /// <summary>
            /// Horizontal and vertical binning are passed as uint and checked. A rejected mode, for
            /// example QHYCCD_ERROR_BINMODE, throws with both factors included.
            /// </summary>
            public void SetBin(int xbin, int ybin)
            {
                CheckResult(NativeMethods.SetQHYCCDBinMode(Handle, (uint)xbin, (uint)ybin), MethodBase.GetCurrentMethod(), xbin, ybin);
            }

            /// <summary>
            /// The depth is cast to uint and included in the exception's parameters if the SDK
            /// rejects it.
            /// </summary>
            public void SetBitDepth(int depth)
            {
                CheckResult(NativeMethods.SetQHYCCDBitsMode(Handle, (uint)depth), MethodBase.GetCurrentMethod(), depth);
            }

            /// <summary>
            /// Returns the SDK's buffer length unchanged and unchecked. A caller would typically
            /// allocate at least this many bytes before passing a buffer to StillReadout or
            /// GetQHYCCDLiveFrame.
            /// </summary>
            public int GetFrameSize()
            {
                return NativeMethods.GetQHYCCDMemLength(Handle);
            }

            /// <summary>
            /// Queried from the device on every read, not cached.
            /// </summary>
            public DeviceTypes DeviceType
            {
                get
                {
                    return NativeMethods.GetQHYCCDType(Handle);
                }
            }

            /// <summary>
            /// Sends the bool straight through and includes it in the exception's parameters on
            /// failure.
            /// </summary>
            public void SetDebayer(bool onoff)
            {
                CheckResult(NativeMethods.SetQHYCCDDebayerOnOff(Handle, onoff), MethodBase.GetCurrentMethod(), onoff);
            }

            /// <summary>
            /// Reads and writes use a single character. The getter returns the first character of a
            /// 64-character status buffer. The setter sends the given string with a length argument
            /// of 1.
            /// </summary>
            public string FilterWheelPosition
            {
                get
                {
                    StringBuilder sb = new StringBuilder(64);
                    CheckResult(NativeMethods.GetQHYCCDCFWStatus(Handle, sb), MethodBase.GetCurrentMethod());
                    return sb[0].ToString();
                }
                set
                {
                    CheckResult(NativeMethods.SendOrder2QHYCCDCFW(Handle, value, 1), MethodBase.GetCurrentMethod(), value);
                }
            }

            /// <summary>
            /// Direction and duration in the SDK's own units are passed through unchanged, and both
            /// appear in the exception's parameters on failure.
            /// </summary>
            public void ControlGuide(uint direction, ushort duration)
            {
                CheckResult(NativeMethods.ControlQHYCCDGuide(Handle, direction, duration), MethodBase.GetCurrentMethod(), direction, duration);
            }

            /// <summary>
            /// Only QHYCCD_SUCCESS counts as plugged in. Any other status returns false without
            /// throwing.
            /// </summary>
            public bool IsFilterWheelPluggedIn()
            {
                return NativeMethods.IsQHYCCDCFWPlugged(Handle) == ErrorCodes.QHYCCD_SUCCESS;
            }

            /// <summary>
            /// Starts a single-frame exposure and returns. The pixel data is collected later by
            /// StillReadout, and GetExpRemaining can be polled in between.
            /// </summary>
            public void BeginExposure()
            {
                CheckResult(NativeMethods.ExpQHYCCDSingleFrame(Handle), MethodBase.GetCurrentMethod());
            }

            /// <summary>
            /// Passes the native uint through with no status check.
            /// </summary>
            public uint GetExpRemaining()
            {
                return NativeMethods.GetQHYCCDExposureRemaining(Handle);
            }

            /// <summary>
            /// Calls CancelQHYCCDExposing, not the exposing-and-readout variant.
            /// </summary>
            public void CancelExposure()
            {
                CheckResult(NativeMethods.CancelQHYCCDExposing(Handle), MethodBase.GetCurrentMethod());
            }

            /// <summary>
            /// Unlike GetQHYCCDLiveFrame, this throws on any negative status. The buffer must be
            /// allocated by the caller, and on return the ref arguments hold the frame's actual
            /// format.
            /// </summary>
            public void StillReadout(ref uint width, ref uint height, ref uint bits, ref uint planes, IntPtr buffer)
            {
                CheckResult(NativeMethods.GetQHYCCDSingleFrame(Handle, ref width, ref height, ref bits, ref planes, buffer), MethodBase.GetCurrentMethod());
            }

            /// <summary>
            /// The uint count is cast to int for the caller.
            /// </summary>
            public int GetQHYCCDNumberOfReadModes()
            {
                uint nm;
                CheckResult(NativeMethods.GetQHYCCDNumberOfReadModes(Handle, out nm), MethodBase.GetCurrentMethod());
                return (int)nm;
            }

            /// <summary>
            /// The mode number is cast to uint unchecked and included in the exception's parameters
            /// if the SDK rejects it.
            /// </summary>
            public Size GetQHYCCDReadModeResolution(int modeNumber)
            {
                uint w, h;
                CheckResult(NativeMethods.GetQHYCCDReadModeResolution(Handle, (uint)modeNumber, out w, out h), MethodBase.GetCurrentMethod(), modeNumber);
                return new Size((int)w, (int)h);
            }

            /// <summary>
            /// The name buffer holds 256 characters. The result is whatever text the SDK wrote into
            /// it.
            /// </summary>
            public string GetQHYCCDReadModeName(int modeNumber)
            {
                StringBuilder sb = new StringBuilder(256);
                CheckResult(NativeMethods.GetQHYCCDReadModeName(Handle, (uint)modeNumber, sb), MethodBase.GetCurrentMethod(), modeNumber);
                return sb.ToString();
            }

            /// <summary>
            /// The mode number is cast to uint, and a negative status throws with the mode number
            /// attached.
            /// </summary>
            public void SetQHYCCDReadMode(int modeNumber)
            {
                CheckResult(NativeMethods.SetQHYCCDReadMode(Handle, (uint)modeNumber), MethodBase.GetCurrentMethod(), modeNumber);
            }

            /// <summary>
            /// Returns the active mode as an int in the same numbering the other read-mode methods
            /// use.
            /// </summary>
            public int GetQHYCCDReadMode()
            {
                uint modeNumber;
                CheckResult(NativeMethods.GetQHYCCDReadMode(Handle, out modeNumber), MethodBase.GetCurrentMethod());
                return (int)modeNumber;
            }
        }
        
        /// <summary>
        /// The single failure gate for the wrappers. Any negative code throws CameraException
        /// carrying the code's enum name, the calling method and any extra parameters. Zero and
        /// positive codes return silently. A negative value with no named member, such as -30, uses
        /// its number as the name.
        /// </summary>
        static void CheckResult(ErrorCodes errorcode, MethodBase callingMethod, params object[] parameters)
        {
            if((int)errorcode < 0)
            {
                throw new CameraException(errorcode.ToString(), callingMethod, parameters);
            }
        }
	}
}
