/*
 * Wraps a native camera library behind static methods that log each call's arguments and outcome.
 * Each public wrapper follows the same order: TraceStart with its formatted inputs, the P/Invoke
 * call through the nested NativeMethods class, then TraceResult or TraceNoResult. All trace
 * helpers share the static counter _messageCount. Each trace attempt increments it, and only
 * attempts that leave it below 200 are logged. StopLive sets the counter back to zero. The helpers
 * take the logged method name from stack frame 1, so they must be called directly from the wrapper
 * whose name should appear. The enums carry integer codes across the native boundary in both
 * directions.
 */
using System;
using System.Diagnostics;
using RenreVia.Base.Utilities;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RenreVia.Cameras.QHY
{
    class QHYFireCamDLL
    {
        #region Fields

        /// <summary>
        /// Counts trace attempts since the class was loaded or since the last StopLive; ShouldTrace
        /// is the only place that increments it.
        /// </summary>
        private static int _messageCount;

        /// <summary>
        /// Members after the first have no explicit values, so they count up from 0:
        /// CONTROL_CONTRAST is 1, CONTROL_EXPOSURE is 8 and CONTROL_COOLER is 15. These integers
        /// are what the native control functions receive.
        /// </summary>
        internal enum CONTROL_ID : int
        {
            CONTROL_BRIGHTNESS = 0,// brightness
            CONTROL_CONTRAST,
            CONTROL_WBR,
            CONTROL_WBB,
            CONTROL_WBG,
            CONTROL_GAMMA,
            CONTROL_GAIN,
            CONTROL_OFFSET,
            CONTROL_EXPOSURE,
            CONTROL_SPEED,
            CONTROL_TRANSFERBIT,
            CONTROL_USBTRAFFIC,
            CONTROL_ROWNOISERE,
            CONTROL_HDRMODE,
            CONTROL_TEMP,
            CONTROL_COOLER,
        };

        /// <summary>
        /// Implicit values run from BLUR_NO_SCALE = 0 to BILATERAL = 4.
        /// </summary>
        private enum SMOOTHTYPE : int
        {
            BLUR_NO_SCALE,
            BLUR,
            GAUSSIAN,
            MEDIAN,
            BILATERAL,
        };

        /// <summary>
        /// Numbering starts at 1, so GB=1, GR=2, BG=3, RG=4. A native return of 0 or any other
        /// unlisted integer still converts, but as an unnamed value whose ToString prints the
        /// digits.
        /// </summary>
        internal enum BAYER_ID : int
        {
            BAYER_GB = 1,
            BAYER_GR,
            BAYER_BG,
            BAYER_RG,
        }

        /// <summary>
        /// Values are explicit and not in ascending order. Entries without a value follow the one
        /// before them, so IMG0H=1, IMG0L=2 and IMG0X=3. Any integer the native side returns is
        /// accepted, even if it is not listed here.
        /// </summary>
        public enum QHYDeviceType : int
        {
            DEVICETYPE_IMG0S = 0,
            DEVICETYPE_IMG0H,
            DEVICETYPE_IMG0L,
            DEVICETYPE_IMG0X,
            DEVICETYPE_IMG1S = 10,
            DEVICETYPE_IMG2S = 20,
            DEVICETYPE_IMG3S = 30,
            DEVICETYPE_IMG5S = 50,
            DEVICETYPE_IMG1E = 110,
            DEVICETYPE_IMG3T = 130,
            DEVICETYPE_IMG2P = 220,
            DEVICETYPE_QHY6S = 360,
            DEVICETYPE_QHY8L = 385,
            DEVICETYPE_QHY9S = 390,

            DEVICETYPE_QHY5 = 51,
            DEVICETYPE_QHY5II = 52,
            DEVICETYPE_QHY5LII = 53,
            DEVICETYPE_QHY5TII = 54,
            DEVICETYPE_QHY5RII = 55,
            DEVICETYPE_QHY5PII = 56,
            DEVICETYPE_QHY5VII = 57,

            DEVICETYPE_Q16000 = 160,
            DEVICETYPE_QHY22 = 694,
            DEVICETYPE_QHY16 = 16,
            DEVICETYPE_UNKNOWN = -1,

        };

        #endregion

        #region Public methods
        public static string GetDeviceName(QHYDeviceType deviceType)
        {
            // For a named value, ToString gives the member name, so DEVICETYPE_QHY5II becomes
            // "QHY5II" and DEVICETYPE_UNKNOWN becomes "UNKNOWN". An unlisted value such as 999
            // prints as "999", which has no prefix to strip.
            return deviceType.ToString().Replace("DEVICETYPE_", "");
        }

        public static string GetDeviceName(int icamera)
        {
            // Queries the native device type for the given camera index, so this overload also
            // produces trace lines for GetCameraDevicetype.
            return GetDeviceName(GetCameraDevicetype(icamera));
        }

        public static int OpeniCamera(int id)
        {
            TraceStart("id={0}", id);
            // The native integer is returned unchanged; this wrapper does not interpret it.
            int returnVal = NativeMethods.OpeniCamera(id);
            TraceResult(returnVal);
            return returnVal;
        }

        // Start getting camera data (live)
        public static void BeginLive()
        {
            // An empty format with no arguments formats to an empty string, so TraceStart logs its
            // "starting" form instead of a parameter list.
            TraceStart("");
            NativeMethods.BeginLive();
            TraceNoResult();
        }

        // Get image data of the region of interest
        public static void GetROIImageData(int ow, int oh, int width, int height, int bpp, int channels, IntPtr rawArray, uint bufferSize)
        {
            // The pointer is logged as eight-digit hex through ToInt64. bufferSize appears only in
            // the log and is not passed to the native call.
            TraceStart("ow={0}, oh={1}, width={2}, height={3}, bpp={4}, channels={5}, rawArray=0x{6:x8}, bufferSize={7}", ow, oh, width, height, bpp, channels, rawArray.ToInt64(), bufferSize);
            NativeMethods.GetROIImageData(ow, oh, width, height, bpp, channels, rawArray);
            TraceNoResult();
        }

        // Get image data
        public static void GetImageData(Int32 w, Int32 h, Int32 bpp, Int32 channels, IntPtr rawArray, UInt32 bufferSize)
        {
            // Here rawArray is logged with the default IntPtr ToString, which is decimal, unlike
            // the hex form in GetROIImageData. bufferSize is again only logged.
            TraceStart("w={0}, h={1}, bpp={2}, channels={3}, rawArray={4}, bufferSize={5}", w, h, bpp, channels, rawArray, bufferSize);
            NativeMethods.GetImageData(w, h, bpp, channels, rawArray);
            TraceNoResult();
        }

        // Stop Getting camera data(live)
        public static void StopLive()
        {
            // The reset comes before TraceStart so that StopLive's own trace lines are logged.
            // Each later session then gets a fresh budget of 199 logged messages.
            _messageCount = 0;
            TraceStart("");
            NativeMethods.StopLive();
            TraceNoResult();
        }

        // Set Binning value
        public static void SetBin(int w, int h)
        {
            TraceStart("w={0}, h={1}", w, h);
            NativeMethods.SetBin(w, h);
            TraceNoResult();
        }

        // Check whether camera is color camera
        public static bool IsColorCam()
        {
            TraceStart("");
            // The native one-byte return is read as a bool because of the I1 marshalling on the
            // import.
            bool returnVal = NativeMethods.IsColorCam();
            TraceResult(returnVal);
            return returnVal;
        }

        // Check whether camera is AstroCcd
        public static bool IsAstroCcd(int devType)
        {
            TraceStart("devType={0}", devType);
            bool returnVal = NativeMethods.IsAstroCcd(devType);
            TraceResult(returnVal);
            return returnVal;
        }

        // Get camera frame length
        public static int GetMaxFrameLength()
        {
            TraceStart("");
            int returnVal = NativeMethods.GetMaxFrameLength();
            TraceResult(returnVal);
            return returnVal;
        }

        // Set Image resolution
        public static void SetResolution(int x, int y)
        {
            TraceStart("x={0}, y={1}", x, y);
            NativeMethods.SetResolution(x, y);
            TraceNoResult();
        }

        // Get Image format
        public static void GetImageFormat(out int w, out int h, out int bpp, out int channels)
        {
            TraceStart("");
            NativeMethods.GetImageFormat(out w, out h, out bpp, out channels);
            // TraceStart is reused after the call to log the out values. This method therefore
            // spends three counts from the trace budget rather than two.
            TraceStart("[result values] w={0}, h={1}, bpp={2}, channele={3}", w, h, bpp, channels);
            TraceNoResult();
        }

        // Stretch Pixel value of camera from 16bit to 8bit
        public static void Bit16To8_Stretch(IntPtr inputData16, IntPtr outputData8, int imageX, int imageY, ushort black, ushort white)
        {
            TraceStart("inputdata16={0}, outputData8={1}, imageX={2}, imageY={3}, black={4}, white={5}", inputData16, outputData8, imageX, imageY, black, white);
            // No size or range checks happen here. Both pointers, the dimensions and the black and
            // white levels go to the native routine exactly as given.
            NativeMethods.Bit16To8_Stretch(inputData16, outputData8, imageX, imageY, black, white);
            TraceNoResult();
        }

        // Check whether camera is High-speed
        public static bool IsHighSpeed()
        {
            TraceStart("");
            bool returnVal = NativeMethods.IsHighSpeed();
            TraceResult(returnVal);
            return returnVal;
        }

        // Guide control
        public static UInt32 GuideControl(byte Direction, UInt16 PulseTime)
        {
            TraceStart("Direction={0}, PulseTime={1}", Direction, PulseTime);
            // The byte direction code and 16-bit pulse time are passed through unchanged, and the
            // native unsigned result is logged and returned as is.
            uint returnVal = NativeMethods.GuideControl(Direction, PulseTime);
            TraceResult(returnVal);
            return returnVal;

        }

        // Histogram Statistics and Equalization
        public static uint HistInfo(Int32 x, Int32 y, IntPtr inBuf, IntPtr outBuf, bool enDebug)
        {
            TraceStart("x={0}, y={1}, inbuf={2}, outbuf={3}, endebug={4}", x, y, inBuf, outBuf, enDebug);
            // The enDebug argument is marshalled as a four-byte Win32 BOOL, because its import
            // declares no MarshalAs for it.
            uint returnVal = NativeMethods.HistInfo(x, y, inBuf, outBuf, enDebug);
            TraceResult(returnVal);
            return returnVal;
        }

        // Image image smoothing enhancement function
        public static int Smooth(Int32 x, Int32 y, Int32 bpp, IntPtr InBuf, IntPtr outBuf, bool enDebug)
        {
            TraceStart("x={0}, y={1}, bpp={2}, InBuf={3}, outBuf={4}, enDebug={5}", x, y, bpp, InBuf, outBuf, enDebug);
            // Smooth has the same marshalling for enDebug as HistInfo; the native integer result
            // is returned without interpretation.
            int returnVal = NativeMethods.Smooth(x, y, bpp, InBuf, outBuf, enDebug);
            TraceResult(returnVal);
            return returnVal;
        }
        #endregion

        #region DLL_functions

        // Get the number of cameras
        public static int GetNumberOfCameras()
        {
            TraceStart("");
            int returnVal = NativeMethods.GetNumberOfCameras();
            TraceResult(returnVal);
            return returnVal;
        }

        // Get camera device type
        public static QHYDeviceType GetCameraDevicetype(int icamera)
        {
            TraceStart("icamera={0}", icamera);
            // The native integer is reinterpreted as QHYDeviceType, so the trace shows the member
            // name for known codes and the number for unknown ones.
            QHYDeviceType returnVal = NativeMethods.GetCameraDevicetype(icamera);
            TraceResult(returnVal);
            return returnVal;
        }

        // Check the camera support for functional requirements
        public static bool IsControlAvailable(CONTROL_ID id)
        {
            TraceStart("id={0}", id);
            // The CONTROL_ID is sent to the native side as its underlying integer, following the
            // numbering in that enum.
            bool returnVal = NativeMethods.IsControlAvailable(id);
            TraceResult(returnVal);
            return returnVal;
        }

        // Gets the minimum set value of the camera function
        public static double GetMinValue(CONTROL_ID id)
        {
            TraceStart("id={0}", id);
            // GetMinValue and GetMaxValue return plain doubles from the native side. Nothing here
            // stores them or ties them to SetValue.
            double returnVal = NativeMethods.GetMinValue(id);
            TraceResult(returnVal);
            return returnVal;
        }

        // Gets the maximum value of the camera function
        public static double GetMaxValue(CONTROL_ID id)
        {
            TraceStart("id={0}", id);
            double returnVal = NativeMethods.GetMaxValue(id);
            TraceResult(returnVal);
            return returnVal;
        }

        // Acquisition of the camera sensor Bayer format information
        public static BAYER_ID GetPattern()
        {
            TraceStart("");
            BAYER_ID returnVal = NativeMethods.GetPattern();
            TraceResult(returnVal);
            return returnVal;
        }

        // Sets the value of the camera function
        public static void SetValue(CONTROL_ID id, double value)
        {
            TraceStart("id={0}, value={1}", id, value);
            // The value is not clamped or checked against GetMinValue or GetMaxValue before it is
            // sent.
            NativeMethods.SetValue(id, value);
            TraceNoResult();
        }

        // Acquisition of camera operating parameters
        public static double GetValue(CONTROL_ID id)
        {
            TraceStart("id={0}", id);
            // Reads the current native value for the control; this wrapper does not check
            // IsControlAvailable first.
            double returnVal = NativeMethods.GetValue(id);
            TraceResult(returnVal);
            return returnVal;
        }
        #endregion DLL_functions

        #region Tracing

        /// <summary>
        /// ShouldTrace runs before anything else. Once the budget is used up, no string formatting
        /// or stack trace is built.
        /// </summary>
        private static void TraceResult(object result)
        {
            if (!ShouldTrace())
                return;
            // Uses the default formatting of the boxed result, so enums print their member name
            // and bools print True or False.
            string outputString = string.Format("returned {0}", result);
            // Frame 1 is the wrapper that called this helper, which supplies the method name
            // written to the log.
            MethodBase methodBase = new StackTrace().GetFrame(1).GetMethod();
            Tracer.TraceImpl(LogLevel.Debug, string.Format("QHYAPI : {0} - {1}", methodBase.Name, outputString));
        }

        private static bool ShouldTrace()
        {
            // The counter is incremented before the comparison. The 1st through 199th calls return
            // true, and the 200th and every later call return false until StopLive resets it.
            _messageCount++;
            return _messageCount < 200; 
        }

        private static void TraceNoResult()
        {
            if (!ShouldTrace())
                return;
            MethodBase methodBase = new StackTrace().GetFrame(1).GetMethod();
            Tracer.TraceImpl(LogLevel.Debug, string.Format("QHYAPI : {0} - completed.", methodBase.Name));
        }

        /// <summary>
        /// Shares the same budget and frame-1 rule as TraceResult. A format string containing
        /// literal braces would make string.Format throw, so callers pass only placeholder braces.
        /// </summary>
        private static void TraceStart(string format, params object[] parameters)
        {
            if (!ShouldTrace())
                return;
            string outputString = string.Format(format, parameters);
            MethodBase methodBase = new StackTrace().GetFrame(1).GetMethod();
            // An empty formatted string, as produced by TraceStart(""), selects the "starting"
            // message. Any other string is logged as the parameter list.
            if (string.IsNullOrEmpty(outputString))
            {
                Tracer.TraceImpl(LogLevel.Debug, string.Format("QHYAPI : {0} - starting ", methodBase.Name)); 
            }
            else
            {
                Tracer.TraceImpl(LogLevel.Debug, string.Format("QHYAPI : {0} - parameters : {1}", methodBase.Name, outputString));
            }
        }
        #endregion

        /// <summary>
        /// Every import targets the same DLL with StdCall and SetLastError set. The wrappers above
        /// never read Marshal.GetLastWin32Error, so the recorded error code goes unused here.
        /// </summary>
        static class NativeMethods
        {
            #region DLL_functions

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
            public static extern int OpeniCamera(int id);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void BeginLive();

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void GetROIImageData(Int32 ow, Int32 oh, Int32 width, Int32 height, Int32 bpp, Int32 channels, IntPtr rawArray);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void GetImageData(Int32 w, Int32 h, Int32 bpp, Int32 channels, IntPtr rawArray);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void StopLive();

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void SetBin(Int32 w, Int32 h);

            /// <summary>
            /// MarshalAs I1 reads the bool return as a single byte. Without it, .NET would read a
            /// four-byte Win32 BOOL.
            /// </summary>
            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool IsColorCam();

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool IsAstroCcd(Int32 devType);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern Int32 GetMaxFrameLength();

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void SetResolution(Int32 x, Int32 y);

            /// <summary>
            /// All four outputs are written by the native side into the caller's variables through
            /// out parameters.
            /// </summary>
            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void GetImageFormat(out Int32 w, out Int32 h, out Int32 bpp, out Int32 channels);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void Bit16To8_Stretch(IntPtr inputData16, IntPtr outputData8, Int32 imageX, Int32 imageY, UInt16 black, UInt16 white);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool IsHighSpeed();

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern UInt32 GuideControl(Byte Direction, UInt16 PulseTime);

            /// <summary>
            /// HistInfo and Smooth are declared without MarshalAs on their bool parameter, so the
            /// default four-byte BOOL marshalling applies to it.
            /// </summary>
            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern UInt32 HistInfo(Int32 x, Int32 y, IntPtr inBuf, IntPtr outBuf, bool enDebug);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern Int32 Smooth(Int32 x, Int32 y, Int32 bpp, IntPtr InBuf, IntPtr outBuf, bool enDebug);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern Int32 GetNumberOfCameras();

            /// <summary>
            /// Enum returns and parameters such as QHYDeviceType, CONTROL_ID and BAYER_ID are
            /// marshalled as their underlying 32-bit int.
            /// </summary>
            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern QHYDeviceType GetCameraDevicetype(Int32 icamera);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool IsControlAvailable(CONTROL_ID id);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern double GetMinValue(CONTROL_ID id);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern double GetMaxValue(CONTROL_ID id);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern BAYER_ID GetPattern();

            /// <summary>
            /// The control is passed as an int and the value as an unchanged double; this import
            /// returns nothing, so SetValue reports only completion.
            /// </summary>
            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern void SetValue(CONTROL_ID id, double value);

            [DllImport("SharpQHYCam.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            public static extern double GetValue(CONTROL_ID id);
            #endregion DLL_functions
        }
    }
}
