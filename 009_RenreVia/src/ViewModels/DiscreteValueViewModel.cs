/*
 * Binds one control that has a fixed set of string values to the UI and keeps both sides in step.
 * User edits to Value and Auto are written to the control. The control's Changed and
 * AvailableValuesChanged events flow back into Value and AvailableValues, and a flag stops those
 * updates from being written back. When the control refuses a new value, the old one is restored
 * and a warning tooltip is shown. Controls marked StopPreviewWhenChanging are disabled while
 * capture runs.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using RenreVia.Models;

namespace RenreVia.ViewModels
{
    public sealed class DiscreteValueViewModel : System.IDisposable, INotifyPropertyChanged
    {
        private readonly IDiscreteValuePropertyControl _property;
        private readonly Models.Application _application;
        private bool _auto;
        private string _value;
        private string _toolTip;
        private bool _changeable;
        private bool _warning;
        private bool _enabled;
        private bool _propertiesAvailable;
        /// <summary>
        /// True only while _property_Changed copies the control's value into Value, so that the
        /// Value setter neither writes back nor runs the refusal check.
        /// </summary>
        private bool _handlingPropertyChanged;


        public NamedLambdaCommand PropertiesCommand { get; private set; }

        public DiscreteValueViewModel(IDiscreteValuePropertyControl property, RenreVia.Models.Application application)
        {
            Enabled = true;
            // _property must be assigned before Auto below, because the Auto setter writes to it;
            // if the control reports automatic mode, that value is written back to it.
            _property = property;
            _application = application;
            ToolTip = _property.ToolTip;
            Auto = property.Automatic;
            AutoAvailable = property.AutoAvailable;            
            // The field is set directly so that construction does not write the value to the
            // control.
            _value = _property.Value;
            Name = _property.Name.DisplayName;
            // Manual edits are possible only when the control allows manual mode and automatic
            // mode is off.
            Changeable = property.ManualAvailable && !Auto;
            AvailableValues = new ObservableCollection<string>(property.AvailableValues);
            PropertiesAvailable = _property.HasProperties;
            if (PropertiesAvailable)
            {
                // PropertiesCommand stays null when the control has no properties; a null button
                // text falls back to "Properties...".
                PropertiesCommand = new NamedLambdaCommand(x => true, x => _property.ShowProperties(), _property.PropertiesButtonText ?? "Properties...");
            }
            _property.Changed += _property_Changed;
            _property.AvailableValuesChanged += PropertyOnAvailableValuesChanged;

            _application.OnCaptureEvent += ApplicationOnOnCaptureEvent;
        }

        private void ApplicationOnOnCaptureEvent(object sender, CaptureEventArgs captureEventArgs)
        {
            // Other controls ignore capture events and keep their Enabled state.
            if (_property.StopPreviewWhenChanging)
            {
                switch (captureEventArgs.CaptureEvent)
                {
                    case CaptureEvents.CaptureStarted:
                        Enabled = false;
                        break;
                    case CaptureEvents.CaptureStopped:
                        Enabled = true;
                        break;
                }
            }

        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Brings AvailableValues in line with the control's current list without replacing the
        /// collection, so bindings see individual inserts and removals. Each new value is inserted
        /// at its index in the new list when that index exists, and appended otherwise; for
        /// example, current [A, C] and new [A, B, C] inserts B at 1. Values no longer offered are
        /// then removed.
        /// </summary>
        private void PropertyOnAvailableValuesChanged(object sender, EventArgs eventArgs)
        {
            var newValues = _property.AvailableValues.ToList();
            foreach (string s in newValues.Where(x=>!AvailableValues.Contains(x)).ToList())
            {
                var newIndex = newValues.IndexOf(s);
                if (newIndex < AvailableValues.Count)
                {
                    AvailableValues.Insert(newIndex, s);
                }
                else
                {
                    AvailableValues.Add(s);
                }
            }

            foreach (var s in AvailableValues.Where(x => !newValues.Contains(x)).ToList())
            {
                if (s == Value)
                {
                    // Current value is going, try to reset the value
                    _property_Changed(this, null);
                }
                AvailableValues.Remove(s);
            }
        }

        public ObservableCollection<string> AvailableValues { get; }

        public bool Changeable
        {
            get { return _changeable; }
            set
            {
                if (value.Equals(_changeable)) return;
                _changeable = value;
                OnPropertyChanged("Changeable");
            }
        }

        public string Name { get; private set; }

        private void _property_Changed(object sender, EventArgs e)
        {
            _handlingPropertyChanged = true;
            // The try/finally clears the flag even if the Value setter throws.
            try
            {
                Value = _property.Value;
            }
            finally
            {
                _handlingPropertyChanged = false;
            }

        }

        public bool AutoAvailable { get; private set; }

        public bool Auto
        {
            get { return _auto; }
            set
            {
                if (value.Equals(_auto)) return;
                _auto = value;
                // The control is updated immediately, and Changeable is recomputed after the
                // notification.
                _property.Automatic = value;
                OnPropertyChanged("Auto");
                Changeable = _property.ManualAvailable && !_auto;
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // Setting the same value does nothing.
                if (value == _value) return;
                var oldValue = _value;
                _value = value;
                try
                {
                    // Write-back is skipped when the change came from the control itself.
                    if (!_handlingPropertyChanged)
                    {
                        _property.Value = _value;
                    }
                }
                catch(Exception ex)
                {
                    Tracer.TraceException(string.Format("Exception when trying to set property {0} to {1}", Name, _value), ex);
                    // The exception is traced and then rethrown, so the caller still sees the
                    // failure.
                    throw;
                }
                // A control that still reports the old value after the write is treated as
                // refusing it. For example, with old value "A", setting "B" while the control
                // keeps "A" reverts _value to "A", turns Warning on and raises a Value
                // notification so the UI shows "A" again.
                if (_property.Value == oldValue && !_handlingPropertyChanged)
                {
                    ToolTip = "This control cannot currently be changed,\r\nperhaps due to the value of other controls.";
                    Warning = true;
                    _value = oldValue;
                    OnPropertyChanged("Value");
                }
                else
                {
                    // Accepted values, and every refresh from the control, clear any warning and
                    // restore the control's own tooltip.
                    OnPropertyChanged("Value");
                    Warning = false;
                    ToolTip = _property.ToolTip;
                }
            }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                // No event is raised when the value is unchanged, and two nulls count as equal.
                if (value == null && _toolTip == null) return;
                if (value != null && value.Equals(_toolTip)) return;
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        public bool Warning
        {
            get { return _warning; }
            set
            {
                if (value == _warning) return;
                _warning = value;

                OnPropertyChanged("Warning");
            }
        }

        public bool PropertiesAvailable
        {
            get { return _propertiesAvailable; }
            set
            {
                if (value == _propertiesAvailable) return;
                _propertiesAvailable = value;
                OnPropertyChanged("PropertiesAvailable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            // Removes all three handlers added in the constructor, so the control and the
            // application stop calling into this view model.
            _property.Changed -= _property_Changed;
            _property.AvailableValuesChanged -= PropertyOnAvailableValuesChanged;
            _application.OnCaptureEvent -= ApplicationOnOnCaptureEvent;
        }
    }
}
