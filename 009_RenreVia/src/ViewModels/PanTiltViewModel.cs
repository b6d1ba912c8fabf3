using System;
using System.ComponentModel;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// Moves the region of interest over the sensor (the ROI X and Y offsets) in one control:
    /// four step buttons, a step size remembered for each camera, and Centre, which uses the
    /// camera's own pan/tilt reset where it has one, else puts both offsets mid-range.
    /// </summary>
    public sealed class PanTiltViewModel : IDisposable, INotifyPropertyChanged
    {
        private readonly IIntPropertyControl _x;
        private readonly IIntPropertyControl _y;
        private readonly IDiscreteValuePropertyControl _reset;
        private readonly PersistedInt _step;

        public PanTiltViewModel(string cameraName, IIntPropertyControl x, IIntPropertyControl y, IDiscreteValuePropertyControl reset)
        {
            _x = x;
            _y = y;
            _reset = reset;
            _step = new PersistedInt("PanTiltStep." + cameraName, 16);
            _x.Changed += OnControlChanged;
            _y.Changed += OnControlChanged;
            LeftCommand = new LambdaCommand(o => Enabled, o => Move(-Step, 0));
            RightCommand = new LambdaCommand(o => Enabled, o => Move(Step, 0));
            UpCommand = new LambdaCommand(o => Enabled, o => Move(0, -Step));
            DownCommand = new LambdaCommand(o => Enabled, o => Move(0, Step));
            CentreCommand = new LambdaCommand(o => Enabled, o => Centre());
        }

        public string Name => "Pan/Tilt";

        public bool Enabled => _x.Enabled && _y.Enabled;

        public int X => _x.Value;
        public int Y => _y.Value;

        public int Step
        {
            get { return Math.Max(1, _step.Value); }
            set
            {
                if (value < 1 || value == _step.Value) return;
                _step.Value = value;
                OnPropertyChanged(nameof(Step));
            }
        }

        public LambdaCommand LeftCommand { get; }
        public LambdaCommand RightCommand { get; }
        public LambdaCommand UpCommand { get; }
        public LambdaCommand DownCommand { get; }
        public LambdaCommand CentreCommand { get; }

        /// <summary>
        /// Moves the offsets by dx, dy, each kept inside its range and on its control's step.
        /// </summary>
        public void Move(int dx, int dy)
        {
            if (dx != 0)
                _x.Value = Clamp(_x, _x.Value + dx);
            if (dy != 0)
                _y.Value = Clamp(_y, _y.Value + dy);
            OnPropertyChanged(string.Empty);
        }

        public void Centre()
        {
            if (_reset != null && _reset.Available)
            {
                foreach (var v in _reset.AvailableValues)
                {
                    _reset.Value = v;
                    break;
                }
            }
            else
            {
                _x.Value = Clamp(_x, (_x.Minimum + _x.Maximum) / 2);
                _y.Value = Clamp(_y, (_y.Minimum + _y.Maximum) / 2);
            }
            OnPropertyChanged(string.Empty);
        }

        private static int Clamp(IIntPropertyControl c, int value)
        {
            value = Math.Max(c.Minimum, Math.Min(c.Maximum, value));
            if (c.Step > 1)
                value = c.Minimum + (value - c.Minimum) / c.Step * c.Step;
            return value;
        }

        private void OnControlChanged(object sender, CameraPropertyChangedEventArgs e)
        {
            OnPropertyChanged(string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose()
        {
            _x.Changed -= OnControlChanged;
            _y.Changed -= OnControlChanged;
        }
    }
}
