using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A control that brings its own user interface: Control is a WPF element (a WinForms one is
    /// hosted in a WindowsFormsHost), shown as it is under the control's name.
    /// </summary>
    public class CustomControlViewModel : PropertyViewModelBase
    {
        public CustomControlViewModel(IBasePropertyControl control, object ui) : base(control)
        {
            Control = ui;
        }

        public object Control { get; }
    }
}
