using System;

namespace LorneLor
{
    /// <summary>
    /// The members of the device wrapper that the decompile lost: creating and freeing the native
    /// camera object, the frame grab and the UART send.
    /// </summary>
    public partial class BriroBexCamera
    {
        public unsafe BriroBexCamera()
        {
            sdk = NativeMethods.LORNELOR_Create();
        }

        ~BriroBexCamera()
        {
            Dispose(false);
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (sdk != null)
            {
                NativeMethods.LORNELOR_Destroy(sdk);
                sdk = null;
            }
        }

        /// <summary>
        /// Returns 1 when a frame has been read into RawData (8-bit data width) or RawData16
        /// (12-bit data width, samples high byte first), otherwise 0.
        /// </summary>
        public unsafe int GrabFrame()
        {
            byte[] data8 = RawData;
            ushort[] data16 = RawData16;
            if (data8 == null || data16 == null)
                return 0;
            int n;
            fixed (byte* p8 = data8)
            fixed (ushort* p16 = data16)
            {
                n = NativeMethods.LORNELOR_GrabFrame(sdk, p8, p16, Math.Min(data8.Length, data16.Length));
            }
            if (n == 1)
                ImgCount++;
            return n;
        }

        /// <summary>
        /// Returns 1 when the whole buffer was sent, otherwise 0.
        /// </summary>
        public unsafe int SendUartData(byte[] Buffer, int len)
        {
            if (Buffer == null || len < 0 || len > Buffer.Length)
                return 0;
            fixed (byte* p = Buffer)
            {
                return NativeMethods.LORNELOR_SendUartData(sdk, p, len);
            }
        }
    }
}
