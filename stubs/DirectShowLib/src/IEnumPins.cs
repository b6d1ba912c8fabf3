// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a pin enumeration.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IEnumPins
    {
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
        int Reset();
    }
}
