/*
 * Disposable filter wheel handle giving filter names, focus offsets, a settable Position, the
 * device name and a configuration dialog.
 */
using System;
using System.Windows.Forms;

namespace RenreVia.Interfaces
{
    public interface IWheelProxy : IDisposable
    {
        string[] GetFilterNames();
        int[] GetFocusOffsets();
        int Position { get; set; }
        string DeviceName { get; }
        void Configure(IWin32Window parentWindow);
    }
}
