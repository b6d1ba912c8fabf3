// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the video renderer's window.
using System;
using System.Drawing;

namespace DirectShowLib
{
    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);
        int put_WindowStyle(WindowStyle WindowStyle);
        int put_Visible(OABool Visible);
        int SetWindowPosition(int Left, int Top, int Width, int Height);
    }
}
