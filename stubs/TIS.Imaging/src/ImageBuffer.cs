// Stands in for TIS.Imaging.ImageBuffer: one frame in unmanaged memory, rows of BytesPerLine.
using System;
using System.Runtime.InteropServices;

namespace TIS.Imaging
{
    public unsafe class ImageBuffer : IDisposable
    {
        private IntPtr _memory;

        public ImageBuffer(int bytesPerLine, int lines)
        {
            BytesPerLine = bytesPerLine;
            Lines = lines;
            _memory = Marshal.AllocHGlobal(bytesPerLine * lines);
        }

        public byte* Ptr => (byte*)_memory;
        public int BytesPerLine { get; }
        public int Lines { get; }

        public void Dispose()
        {
            if (_memory != IntPtr.Zero)
                Marshal.FreeHGlobal(_memory);
            _memory = IntPtr.Zero;
        }
    }
}
