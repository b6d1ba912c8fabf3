// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a camera's pan/tilt/exposure controls.
using System;
using System.Drawing;

namespace DirectShowLib
{
    // Windows' interface id, by which FindInterface and BindToObject look the interface up.
    [System.Runtime.InteropServices.Guid("C6E13370-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags);
        int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags);
        int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags);
    }
}
