// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a pin enumeration over a list (internal).

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    internal class PinList : IEnumPins
    {
        private readonly List<IPin> _pins;
        private int _next;

        public PinList(IEnumerable<IPin> pins)
        {
            _pins = new List<IPin>(pins);
        }

        public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
        {
            int n = 0;
            while (n < cPins && _next < _pins.Count)
                ppPins[n++] = _pins[_next++];
            if (pcFetched != IntPtr.Zero)
                Marshal.WriteInt32(pcFetched, n);
            return n == cPins ? 0 : 1;
        }

        public int Reset()
        {
            _next = 0;
            return 0;
        }
    }
}
