/*
 * Adapts an integer camera control to an integer feature with an auto switch, caching the
 * control's value in _value. A null control leaves the feature unavailable with no range, while
 * otherwise the bounds come from the control with a step of 1. Refresh reloads the cache from the
 * control.
 */
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    class IntFeature : FeatureBase, IIntFeature, IBoolSwitch
    {
        private readonly CameraControl _control;
        private long _value;

        public IntFeature(PropertyName name, CameraControl control)
            : base(name)
        {
            IsAvailable = false;
            _control = control;

            if (control == null) return;

            IsWritable = true;
            IsImplemented = true;
            IsAvailable = true;

            if (!IsAvailable) return;

            Minimum = control.MinValue;
            Maximum = control.MaxValue;
            Step = 1;

            _value = control.Value;
            ((IBoolSwitch)this).Value = control.IsAuto;
        }

        public IntFeature(PropertyName name, int value, CameraControl control)
            : this(name, control)
        {
            SetValue(value);
        }

        public long Minimum { get; }

        public long Maximum { get; }

        public virtual long Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        /// <summary>
        /// The value is narrowed to int, written, then read back, so the cache holds whatever the
        /// control kept rather than the requested number.
        /// </summary>
        private void SetValue(long value)
        {
            _control.Value = (int)value;
            _value = _control.Value;
        }

        public long Step { get; }

        bool IBoolSwitch.Enabled => _control != null && _control.IsAutoAvailable;

        bool IBoolSwitch.Value
        {
            get { return _control != null && _control.IsAuto; }
            // Requests are ignored when the control offers no auto mode, and IsAuto is only
            // written when it would change.
            set
            {
                if (!((IBoolSwitch)this).Enabled)
                    return;

                if (_control.IsAuto != value)
                    _control.IsAuto = value;
            }
        }

        public override void Refresh()
        {
            if (_control != null) _value = _control.Value;
        }
    }
}
