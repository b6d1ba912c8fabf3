/*
 * Supplies the WinForms window that hosts a preview.
 */
namespace RenreVia.Base.Interfaces
{
    public interface IPreviewHost
    {
        System.Windows.Forms.IWin32Window Window { get; }
    }
}
