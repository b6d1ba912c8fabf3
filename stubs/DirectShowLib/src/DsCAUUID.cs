// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a counted array of GUIDs in task memory.

using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;

        public Guid[] ToGuidArray()
        {
            var result = new Guid[cElems];
            var size = Marshal.SizeOf(typeof(Guid));
            for (int i = 0; i < cElems; i++)
                result[i] = (Guid)Marshal.PtrToStructure(new IntPtr(pElems.ToInt64() + i * size), typeof(Guid));
            return result;
        }
    }
}
