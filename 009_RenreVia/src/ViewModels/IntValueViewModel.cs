using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    public class IntValueViewModel : NumericValueViewModel<int>
    {
        private readonly IIntPropertyControl _control;

        public IntValueViewModel(IIntPropertyControl control) : base(control)
        {
            _control = control;
        }

        public int Step => _control.Step < 1 ? 1 : _control.Step;
    }
}
