/*
 * Combines two camera controls into one cooler power feature: a manual PWM setting and a read-back
 * of the current PWM. Auto mode is stored in the manual control itself, as Int32.MaxValue + 1
 * (2147483648), and the switch reports auto whenever the manual control holds that value. The
 * integer Value reports the current PWM in auto mode and the manual setting otherwise. Writes
 * always go to the manual control, so writing a power also ends auto mode. The range is fixed at
 * 0–255.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.QHY
{
    class CoolerPowerFeature : FeatureBase, IIntFeature, IBoolSwitch
    {
        private readonly IntFeature _manualPwm;
        private readonly IntFeature _autoPwm;
        private readonly bool _autoenabled;

        public CoolerPowerFeature(QHYSDK.Camera camera) : base(ControlNames.CoolerPower)
        {
            _manualPwm = new IntFeature(ControlNames.CoolerPower, camera, QHYSDK.CONTROL_ID.CONTROL_MANULPWM);
            _autoPwm = new IntFeature(ControlNames.CoolerPower, camera, QHYSDK.CONTROL_ID.CONTROL_CURPWM);
            IsAvailable = _manualPwm.IsAvailable || _autoPwm.IsAvailable;
            _autoenabled = _autoPwm.IsAvailable;
            Minimum = 0;
            Maximum = 255;
            Step = 1;
            Enabled = true;
        }

        #region IValueFeature<long> Members

        public long Minimum { get; }

        public long Maximum { get; }

        long IValueFeature<long>.Value
        {
            get
            {
                if (IsAuto())
                    return _autoPwm.Value;
                return _manualPwm.Value;
            }
            set { _manualPwm.Value = value; }
        }

        public new bool Enabled { get; }

        public long Step { get; }

        #endregion

        bool IBoolSwitch.Value
        {
            get { return IsAuto(); }
            set
            {
                // Turning auto off copies the current PWM into the manual control, so the cooler
                // keeps its present power instead of jumping to another level. AutoChanged fires
                // in both directions.
                _manualPwm.Value = value ? (long) Int32.MaxValue + 1 : _autoPwm.Value;
                OnAutoChanged();
            }
        }

        private bool IsAuto()
        {
            return _manualPwm.Value == (uint) Int32.MaxValue + 1;
        }

        bool IBoolSwitch.Enabled => _autoenabled;

        public event EventHandler<EventArgs> AutoChanged;

        /// <summary>
        /// Only the current-PWM control is re-read here; the manual control is not refreshed.
        /// </summary>
        public override void Refresh()
        {
            _autoPwm.Refresh();
        }

        protected virtual void OnAutoChanged()
        {
            AutoChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
