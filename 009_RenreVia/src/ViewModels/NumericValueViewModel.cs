using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A number with a range (a slider and a text box in the panel), with Auto where the control
    /// offers it. Typed text goes through the control's own TryParse; text it refuses is ignored.
    /// </summary>
    public abstract class NumericValueViewModel<T> : PropertyViewModelBase where T : struct
    {
        private readonly IValuePropertyControlT<T> _control;

        protected NumericValueViewModel(IValuePropertyControlT<T> control) : base(control)
        {
            _control = control;
            _control.AutoChanged += (s, e) => OnPropertyChanged(string.Empty);
        }

        public T Minimum => _control.Minimum;
        public T Maximum => _control.Maximum;

        public T Value
        {
            get { return _control.Value; }
            set
            {
                if (Equals(value, _control.Value)) return;
                _control.Value = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public string ValueText
        {
            get { return _control.ValueText; }
            set
            {
                var parsed = _control.TryParse(value);
                if (parsed != null)
                    Value = parsed.Value;
            }
        }

        public bool AutoAvailable => _control.AutoAvailable;

        public bool Auto
        {
            get { return _control.Automatic; }
            set
            {
                if (value == _control.Automatic) return;
                _control.Automatic = value;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The value can be set by hand: manual is offered and Auto is off.
        /// </summary>
        public bool Changeable => _control.ManualAvailable && !_control.Automatic;
    }
}
