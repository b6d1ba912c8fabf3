using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    public class DoubleValueViewModel : NumericValueViewModel<double>
    {
        public DoubleValueViewModel(IDoublePropertyControl control) : base(control)
        {
        }
    }
}
