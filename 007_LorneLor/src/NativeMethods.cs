/*
 * Declares the native camera library's entry points as raw Cdecl imports with pointer arguments.
 * LORNELOR_Create returns the LORNELOR handle, and every other import takes that handle as its
 * first argument. Strings come back as C char pointers (sbyte*), so the runtime does no string
 * marshalling or freeing for them. Buffers go out as raw byte or ushort pointers that the caller
 * supplies. The three capability queries return a 32-bit int that is read as a bool.
 */
using System.Runtime.InteropServices;

namespace LorneLor
{
    /// <summary>
    /// The native i-Nova SDK functions the device wrapper calls. Under Mono, LorneLorNative.dll is
    /// the stand-in libLorneLorNative.so (stubs/native/LorneLorNative), mapped in I-Nova_x64.dll.config.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// One constant, so every import binds to the same library file through the normal
        /// DllImport search.
        /// </summary>
        private const string Lib = "LorneLorNative.dll";

        /// <summary>
        /// The returned pointer is the handle that every other call in this class takes.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern LORNELOR* LORNELOR_Create();

        /// <summary>
        /// Takes the handle from LORNELOR_Create; the managed side holds no other reference to the
        /// native object.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_Destroy(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_MaxCamera(LORNELOR* sdk);

        /// <summary>
        /// The char pointer comes back unmarshalled, and callers read it themselves as a
        /// null-terminated string; n is the camera index passed straight through.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte* LORNELOR_OpenCamera(LORNELOR* sdk, int n);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_CloseCamera(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_SensorID(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte* LORNELOR_SerialNumber(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte* LORNELOR_GetName(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern sbyte* LORNELOR_RecvUartData(LORNELOR* sdk);

        /// <summary>
        /// Enum arguments are blittable and cross as their underlying integer values.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_InitUart(LORNELOR* sdk, BRIROBEX_BAUD_RATE baudRate);

        /// <summary>
        /// The buffer is passed as a raw pointer, so the caller must keep it fixed and valid for
        /// len bytes for the whole call.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_SendUartData(LORNELOR* sdk, byte* buffer, int len);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_InitCamera(LORNELOR* sdk, BRIROBEX_RESOLUTION resolution);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_GetArraySize(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_OpenVideo(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_CloseVideo(LORNELOR* sdk);

        /// <summary>
        /// Both sample pointers and count are passed through unchanged; the memory behind them
        /// belongs to the caller and must stay pinned during the call.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_GrabFrame(LORNELOR* sdk, byte* data8, ushort* data16, int count);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern float LORNELOR_GetRowTime(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LORNELOR_GetExpTime(LORNELOR* sdk);

        /// <summary>
        /// The exposure is given as an unsigned count, matching the uint that LORNELOR_GetExpTime
        /// returns.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetExpTime(LORNELOR* sdk, uint lines);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_CancelLongExpTime(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetROI(LORNELOR* sdk, int hOff, int vOff, int width, int height);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_GetImageHeight(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LORNELOR_GetImageWidth(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern BRIROBEX_FRAME_SPEED LORNELOR_GetFrameSpeed(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetFrameSpeed(LORNELOR* sdk, BRIROBEX_FRAME_SPEED speed);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint LORNELOR_GetAnalogGain(LORNELOR* sdk);

        /// <summary>
        /// The setter takes a ushort while LORNELOR_GetAnalogGain returns a uint, so a read value
        /// above 65535 cannot be written back unchanged.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetAnalogGain(LORNELOR* sdk, ushort gain);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern byte LORNELOR_GetBlackLevel(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetBlackLevel(LORNELOR* sdk, byte blackLevel);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern BRIROBEX_DATA_WIDTH LORNELOR_GetDataWide(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetDataWide(LORNELOR* sdk, BRIROBEX_DATA_WIDTH width);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SendST4(LORNELOR* sdk, byte value);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_InitST4(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetHB(LORNELOR* sdk, ushort hb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetVB(LORNELOR* sdk, ushort vb);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort LORNELOR_GetHB(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort LORNELOR_GetVB(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LORNELOR_SetPixClock(LORNELOR* sdk, ushort pixClock);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort LORNELOR_GetPixClock(LORNELOR* sdk);

        /// <summary>
        /// The result is returned as a native double.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern double LORNELOR_GetSensorTemperature(LORNELOR* sdk);

        /// <summary>
        /// MarshalAs I4 reads the 32-bit int return as a bool: zero is false and any other value is
        /// true.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern bool LORNELOR_HasColorSensor(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern bool LORNELOR_HasST4(LORNELOR* sdk);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern bool LORNELOR_HasUART(LORNELOR* sdk);
    }
}
