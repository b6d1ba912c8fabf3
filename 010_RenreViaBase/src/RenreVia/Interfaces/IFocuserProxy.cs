/*
 * Disposable focuser handle exposing a name and a user control typed only as object.
 */
using System;
using System.Windows.Forms;

namespace RenreVia.Interfaces
{
    public interface IFocuserProxy : IDisposable
    {
        object GetUserControl();
        string GetName();
    }
}
