/*
 * A property control that hands out a WinForms UserControl as its editing UI.
 */
using System.Windows.Forms;

namespace RenreVia.Base.PropertyControls
{
    public interface IUIProvidingPropertyControl : IBasePropertyControl
    {
        UserControl GetUserControl();

    }
}
