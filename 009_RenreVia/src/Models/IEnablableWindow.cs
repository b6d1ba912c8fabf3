/*
 * A Windows Forms window handle that adds a settable Enabled flag.
 */
using System.Windows.Forms;

namespace RenreVia.Models
{
    public interface IEnablableWindow : IWin32Window
    {
        bool Enabled { get; set; }
    }
}
