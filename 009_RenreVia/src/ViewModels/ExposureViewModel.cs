using System.Globalization;
using RenreVia.Base.PropertyControls;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// The exposure, typed in milliseconds; values are rounded to the control's resolution.
    /// </summary>
    public class ExposureViewModel : PropertyViewModelBase
    {
        private readonly IExposurePropertyControl _control;

        public ExposureViewModel(IExposurePropertyControl control) : base(control)
        {
            _control = control;
        }

        public double ExposureMs
        {
            get { return _control.ExposureMs; }
            set
            {
                var resolution = _control.ResolutionMs;
                if (resolution > 0)
                    value = System.Math.Round(value / resolution) * resolution;
                if (value == _control.ExposureMs) return;
                _control.ExposureMs = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public string ExposureText
        {
            get { return ExposureMs.ToString("0.###", CultureInfo.CurrentCulture); }
            set
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var ms) && ms > 0)
                    ExposureMs = ms;
            }
        }
    }
}
