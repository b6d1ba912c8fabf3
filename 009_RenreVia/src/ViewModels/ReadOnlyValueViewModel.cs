using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A value the camera reports but that cannot be set (temperatures, read-only numbers).
    /// </summary>
    public class ReadOnlyValueViewModel : PropertyViewModelBase
    {
        public ReadOnlyValueViewModel(IBasePropertyControl control) : base(control)
        {
        }

        public string ValueText => Property.ValueAsString;
    }
}
