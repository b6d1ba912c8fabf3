using System.Windows.Controls;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A setting that brings its own WPF panel.
    /// </summary>
    public interface IWPFUIProvidingPropertyControl : IBasePropertyControl
    {
        UserControl GetUserControl(IUIProvider uiProvider);
    }
}
