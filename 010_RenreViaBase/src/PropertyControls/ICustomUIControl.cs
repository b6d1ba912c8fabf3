/*
 * A property control that builds its own WinForms UserControl on request.
 */
using System.Windows.Forms;

namespace RenreVia.Base.PropertyControls
{
    public interface ICustomUIControl : IBasePropertyControl
    {
        UserControl CreateCustomControl();
    }
}
