// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a camera's brightness/gain controls.
using System;
using System.Drawing;

namespace DirectShowLib
{
    // Windows' interface id, by which FindInterface and BindToObject look the interface up.
    [System.Runtime.InteropServices.Guid("C6E13360-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags);
        int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags);
        int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags);
    }
}
