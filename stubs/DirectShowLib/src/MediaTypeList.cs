// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a media type enumeration over a pin's stream formats (internal); each media
// type handed out has its own format block, which the caller frees.

using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    internal class MediaTypeList : IEnumMediaTypes
    {
        private readonly IAMStreamConfig _formats;
        private int _next;

        public MediaTypeList(IAMStreamConfig formats)
        {
            _formats = formats;
        }

        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            _formats.GetNumberOfCapabilities(out var count, out _);
            int n = 0;
            while (n < cMediaTypes && _next < count && _formats.GetStreamCaps(_next++, out ppMediaTypes[n], IntPtr.Zero) == HR.S_OK)
                n++;
            if (pcFetched != IntPtr.Zero)
                Marshal.WriteInt32(pcFetched, n);
            return n == cMediaTypes ? 0 : 1;
        }

        public int Reset()
        {
            _next = 0;
            return 0;
        }
    }
}
