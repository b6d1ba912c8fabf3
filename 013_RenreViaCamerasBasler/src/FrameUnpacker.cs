/*
 * Expands 12-bit packed frames, three bytes for every two pixels, into a native buffer of 16-bit
 * values. The object owns that buffer until it is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

namespace RenreVia.Cameras.Basler
{
    /// <summary>
    /// Unpacks 12-bit packed pixel data into 16-bit ushorts
    /// </summary>
    internal sealed class FrameUnpacker : IDisposable
    {
        private readonly int _packedLength;

        public FrameUnpacker(int width, int height, int bitsPerPixel)
        {
            // Sets the expected input size. For example, 4×2 pixels at 12 bits is 12 bytes, which
            // unpack to 16 bytes.
            _packedLength = width * height * bitsPerPixel / 8;
            UnpackedLength = width * height * sizeof(ushort);
            UnpackedData = Marshal.AllocHGlobal(UnpackedLength);
        }

        public IntPtr UnpackedData { get; private set; }

        public int UnpackedLength { get; }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        public unsafe void UnpackData(IntPtr data, int length)
        {
            if (length != _packedLength) throw new InvalidOperationException("Wrong frame length for unpacking");

            var packed10Bytes = (byte*) IntPtr.Add(data, 0).ToPointer();
            var unpackedBayerBufferUshortPtr = (ushort*) IntPtr.Add(UnpackedData, 0).ToPointer();
            var packedBufferPtr      = packed10Bytes + length;
            var packedFourBytesPtr   = packed10Bytes;

            while (packedFourBytesPtr < packedBufferPtr)
            {
                // Each three-byte group yields two pixels, and each 12-bit value is shifted left
                // by 4 to fill the 16-bit range. For example, bytes 0xAB 0xCD 0xEF give 0xABD0 and
                // 0xEFC0.
                byte firstByte  = *packedFourBytesPtr++;
                byte secondByte = *packedFourBytesPtr++;
                byte thirdByte  = *packedFourBytesPtr++;

                *unpackedBayerBufferUshortPtr++ = (ushort) ((firstByte << 4) + (secondByte & 0x0f) << 4); // pix1
                *unpackedBayerBufferUshortPtr++ = (ushort) ((thirdByte << 4) + (secondByte >> 4) << 4); // pix2
            }
        }

        private void Free()
        {
            Marshal.FreeHGlobal(UnpackedData);
            // Zeroing the pointer makes a later Free a no-op, since FreeHGlobal ignores
            // IntPtr.Zero.
            UnpackedData = IntPtr.Zero;
        }

        ~FrameUnpacker()
        {
            Free();
        }
    }
}
