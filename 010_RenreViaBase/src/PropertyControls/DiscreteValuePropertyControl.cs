/*
 * Exposes an enumeration feature as a string property whose choices come from the feature's list
 * of available values. Value is read straight from the feature with no cache. A write runs the
 * base Before/AfterValueChange sequence only when the string differs. Auto mode is delegated to an
 * optional switch; without one the mode reads false and writes to it are dropped.
 */
namespace RenreVia.Base.PropertyControls
{
    using Features;
    using Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    public class DiscreteValuePropertyControl : BasePropertyControl<string, IEnumFeature>, IDiscreteValuePropertyControl
    {
        private readonly IBoolSwitch _autoSwitch;

        public DiscreteValuePropertyControl(IEnumFeature mainFeature, IBoolSwitch autoSwitch, Interfaces.IPreviewControl previewControl, bool stopPreviewWhenChanging = false)
            : this(mainFeature, previewControl, stopPreviewWhenChanging)
        {
            // Assigned after the chained constructor has run, so the value correction there
            // happens while no auto switch is set.
            _autoSwitch = autoSwitch;
        }

        public DiscreteValuePropertyControl(IEnumFeature mainFeature, Interfaces.IPreviewControl previewControl, bool stopPreviewWhenChanging = false)
            : base(mainFeature.Name, mainFeature, previewControl)
        {
            // Set before the correction below because setting Value calls BeforeValueChange, which
            // reads this flag.
            StopPreviewWhenChanging = stopPreviewWhenChanging;

            // if the current value is not one of the available values, switch to the last available one (unless previewing)
            var currentVal = Value;
            var available = new List<string>(AvailableValues);
            if (available.Contains(currentVal))
                return;
            // The correction is skipped while previewing, and an empty list also leaves the value
            // untouched.
            if (previewControl.Previewing)
                return;
            if (available.Count > 0)
                Value = available[available.Count - 1];
        }

        public void SendAvailableValuesChanged()
        {
            AvailableValuesChanged?.Invoke(this, null);
        }

        public virtual IEnumerable<string> AvailableValues => MainFeature.GetAvailableValues();

        public event EventHandler<EventArgs> AvailableValuesChanged;

        public virtual bool HasProperties => false;

        public string PropertiesButtonText { get; set; }

        public virtual void ShowProperties(IWin32Window parentWindow)
        {
            throw new NotImplementedException();
        }

        public override string Value
        {
            get => MainFeature.Value;
            set
            {
                if (value != MainFeature.Value)
                {
                    BeforeValueChange(value);
                    MainFeature.Value = value;
                    AfterValueChange();
                }
            }
        }

        public override void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public override void ReadValue(string s)
        {
            PropertyUtils.ReadValue(this, s);
        }

        public override bool StopPreviewWhenChanging { get; }

        public override void Refresh()
        {
            // Only refreshes the feature; unlike the value-based control, no Changed event is
            // raised here and the base Refresh is not called.
            MainFeature.Refresh();
        }

        public override bool AutoAvailable => _autoSwitch?.Enabled ?? false;

        public override bool Automatic
        {
            // Unlike AutoAvailable, this does not check whether the switch is enabled.
            get => _autoSwitch?.Value ?? false;
            set
            {
                if (_autoSwitch != null)
                    _autoSwitch.Value = value;
            }
        }

        public virtual bool CanAddNewValues => false;
    }
}
