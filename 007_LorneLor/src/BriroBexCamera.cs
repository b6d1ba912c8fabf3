/*
 * Wraps a native camera SDK object reached through the sdk pointer, and each method passes that
 * pointer to one NativeMethods call, so it must point to a live native object before any member is
 * used. Results are converted into managed types: native character pointers are copied into
 * strings, bools become 1 or 0, and some returned values are narrowed to byte. Byte arguments are
 * cast to SDK enum types. InitCamera is the only method here that changes managed state: when it
 * succeeds, it allocates the two public frame buffers at the size the native side reports.
 */
using System;

namespace LorneLor
{
    public partial class BriroBexCamera : IDisposable
    {
        /// <summary>
        /// Allocated only by a successful InitCamera call, with one element per unit of the native
        /// array size.
        /// </summary>
        public byte[] RawData;
        /// <summary>
        /// Holds the same element count as RawData, but in 16-bit elements, so it takes twice the
        /// bytes.
        /// </summary>
        public ushort[] RawData16;
        public int ImgCount;
        private bool m_WordWidth;

        /// <summary>
        /// Native handle passed as the first argument to every NativeMethods call in this class.
        /// </summary>
        private unsafe LORNELOR* sdk;

        public unsafe int MaxCamera()
        {
            return NativeMethods.LORNELOR_MaxCamera(sdk);
        }

        public unsafe string OpenCamera(int n)
        {
            // The String(char*) constructor copies characters up to the first null into a new
            // managed string, so the returned string does not depend on the native buffer
            // afterwards.
            return new string(NativeMethods.LORNELOR_OpenCamera(sdk, n));
        }

        public unsafe void CloseCamera()
        {
            NativeMethods.LORNELOR_CloseCamera(sdk);
        }

        public unsafe int SensorID()
        {
            return NativeMethods.LORNELOR_SensorID(sdk);
        }

        public unsafe string SerialNumber()
        {
            return new string(NativeMethods.LORNELOR_SerialNumber(sdk));
        }

        public unsafe string GetName()
        {
            return new string(NativeMethods.LORNELOR_GetName(sdk));
        }
        
        public unsafe string RecvUartData()
        {
            return new string(NativeMethods.LORNELOR_RecvUartData(sdk));
        }

        public unsafe void InitUart(byte BaudRate)
        {
            // The byte is cast to the enum without a range check, so any value from 0 to 255
            // reaches the native call, including values with no named enum member.
            NativeMethods.LORNELOR_InitUart(sdk, (BRIROBEX_BAUD_RATE)BaudRate);
        }

        public unsafe int InitCamera(byte resolution)
        {
            int n = NativeMethods.LORNELOR_InitCamera(sdk, (BRIROBEX_RESOLUTION)resolution);
            // Only a return value of 1 replaces the buffers. Any other result is passed back
            // unchanged, and RawData and RawData16 keep their previous arrays, or stay null if
            // none were allocated.
            if (n == 1)
            {
                // The old arrays stay published until the new ones replace them: the grab thread
                // reads RawData/RawData16 while a region change re-initialises from another thread.
                // Callers still holding the old references keep the old arrays.
                int i;
                // Both arrays are sized from the native array size. For example, a size of 1000
                // gives 1000 bytes in RawData and 1000 ushorts, 2000 bytes, in RawData16.
                int iSize = NativeMethods.LORNELOR_GetArraySize(sdk);
                RawData = new byte[iSize];
                i = NativeMethods.LORNELOR_GetArraySize(sdk);
                RawData16 = new ushort[i];
            }
            return n;
        }

        public unsafe void OpenVideo()
        {
            NativeMethods.LORNELOR_OpenVideo(sdk);
        }

        public unsafe void CloseVideo()
        {
            NativeMethods.LORNELOR_CloseVideo(sdk);
        }

        public unsafe float GetRowTime()
        {
            return NativeMethods.LORNELOR_GetRowTime(sdk);
        }

        public unsafe uint GetExpTime()
        {
            return NativeMethods.LORNELOR_GetExpTime(sdk);
        }

        public unsafe void SetExpTime(uint Lines)
        {
            NativeMethods.LORNELOR_SetExpTime(sdk, Lines);
        }

        public unsafe void CancelLongExpTime()
        {
            NativeMethods.LORNELOR_CancelLongExpTime(sdk);
        }

        public unsafe void SetROI(int HOff, int VOff, int Width, int Height)
        {
            // The buffers are not resized here; their length changes only when InitCamera next
            // succeeds.
            NativeMethods.LORNELOR_SetROI(sdk, HOff, VOff, Width, Height);
        }

        public unsafe int GetImageHeight()
        {
            return NativeMethods.LORNELOR_GetImageHeight(sdk);
        }

        public unsafe int GetImageWidth()
        {
            return NativeMethods.LORNELOR_GetImageWidth(sdk);
        }

        public unsafe int GetArraySize()
        {
            return NativeMethods.LORNELOR_GetArraySize(sdk);
        }

        public unsafe byte GetFrameSpeed()
        {
            // The cast keeps only the low 8 bits of the native value.
            return (byte)NativeMethods.LORNELOR_GetFrameSpeed(sdk);
        }

        public unsafe void SetFrameSpeed(byte speed)
        {
            NativeMethods.LORNELOR_SetFrameSpeed(sdk, (BRIROBEX_FRAME_SPEED)speed);
        }

        public unsafe uint GetAnalogGain()
        {
            return NativeMethods.LORNELOR_GetAnalogGain(sdk);
        }

        public unsafe void SetAnalogGain(ushort Gain)
        {
            NativeMethods.LORNELOR_SetAnalogGain(sdk, Gain);
        }

        public unsafe byte GetBlackLevel()
        {
            return NativeMethods.LORNELOR_GetBlackLevel(sdk);
        }

        public unsafe void SetBlackLevel(byte BlackLevel)
        {
            NativeMethods.LORNELOR_SetBlackLevel(sdk, BlackLevel);
        }

        public unsafe byte GetDataWide()
        {
            // As with GetFrameSpeed, the cast to byte keeps only the low 8 bits.
            return (byte)NativeMethods.LORNELOR_GetDataWide(sdk);
        }

        public unsafe void SetDataWide(byte bWordWidth)
        {
            NativeMethods.LORNELOR_SetDataWide(sdk, (BRIROBEX_DATA_WIDTH)bWordWidth);
        }

        public unsafe void SendST4(byte value)
        {
            NativeMethods.LORNELOR_SendST4(sdk, value);
        }

        public unsafe void InitST4()
        {
            NativeMethods.LORNELOR_InitST4(sdk);
        }

        public unsafe void SetHB(ushort usHB)
        {
            NativeMethods.LORNELOR_SetHB(sdk, usHB);
        }

        public unsafe void SetVB(ushort usVB)
        {
            NativeMethods.LORNELOR_SetVB(sdk, usVB);
        }

        public unsafe ushort GetHB()
        {
            return NativeMethods.LORNELOR_GetHB(sdk);
        }

        public unsafe ushort GetVB()
        {
            return NativeMethods.LORNELOR_GetVB(sdk);
        }

        public unsafe void SetPixClock(ushort PixClock)
        {
            NativeMethods.LORNELOR_SetPixClock(sdk, PixClock);
        }

        public unsafe ushort GetPixClock()
        {
            return NativeMethods.LORNELOR_GetPixClock(sdk);
        }

        public unsafe double GetSensorTemperature()
        {
            return NativeMethods.LORNELOR_GetSensorTemperature(sdk);
        }

        public unsafe int HasColorSensor()
        {
            // The native bool is returned as 1 for true and 0 for false, the same convention
            // HasST4 and HasUART use.
            return NativeMethods.LORNELOR_HasColorSensor(sdk) ? 1 : 0;
        }

        public unsafe int HasST4()
        {
            return NativeMethods.LORNELOR_HasST4(sdk) ? 1 : 0;
        }

        public unsafe int HasUART()
        {
            return NativeMethods.LORNELOR_HasUART(sdk) ? 1 : 0;
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object after the disposing call
            // has completed.
            GC.SuppressFinalize(this);
        }
    }
}
