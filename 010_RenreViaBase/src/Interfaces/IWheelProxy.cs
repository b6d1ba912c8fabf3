/*
 * Disposable filter wheel wrapper returning filter names and focus offsets as arrays, with
 * settable position and connection and a configuration dialog.
 */
using System;
using System.Windows.Forms;

namespace RenreVia.Base.Interfaces
{
    public interface IWheelProxy : IDisposable
    {
        string[] GetFilterNames();
        int[] GetFocusOffsets();
        int Position { get; set; }
        string DeviceName { get; }
        void Configure(IWin32Window parentWindow);
        bool Connected { get; set; }
        object AscomWheel { get; }
    }
}
