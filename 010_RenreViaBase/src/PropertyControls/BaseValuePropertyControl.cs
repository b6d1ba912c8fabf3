/*
 * Adapts a feature holding TFeatureType values to a control exposing TInterfaceType values, with
 * derived classes supplying ConvertValue and ConvertValueBack. The last feature value seen is
 * cached in _actualValue. Reads and writes of Value update it, and Refresh compares it with the
 * feature to raise Changed when the device value has moved. Auto mode goes through an optional
 * boolean switch, and manual writes are ignored while it is on.
 */
using System;
using System.IO;
using RenreVia.Base.Features;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.PropertyControls
{
    public abstract class BaseValuePropertyControl<TInterfaceType, TFeature, TFeatureType> :
        BasePropertyControl<TInterfaceType, TFeature>,
        IValuePropertyControlT<TInterfaceType>
        where TInterfaceType : struct
        where TFeature:class, IValueFeature<TFeatureType>
        where TFeatureType:IEquatable<TFeatureType>
    {
        private readonly IBoolSwitch _autoSwitch;
        /// <summary>
        /// Kept in feature units, not interface units, so Changed events raised by Refresh carry
        /// these raw values.
        /// </summary>
        private TFeatureType _actualValue;

        public abstract TInterfaceType? TryParse(string text);

        protected BaseValuePropertyControl(PropertyName name, TFeature mainFeature, IBoolSwitch autoSwitch, Interfaces.IPreviewControl previewControl) : base(name, mainFeature, previewControl)
        {
            // Parsed as autoSwitch ?? (mainFeature as IBoolSwitch), so a feature that is itself a
            // switch serves as its own auto switch when none is passed.
            _autoSwitch = autoSwitch??mainFeature as IBoolSwitch;
            if (MainFeature != null && MainFeature.IsImplemented && MainFeature.IsAvailable && MainFeature.IsReadable)
            {
                _actualValue = MainFeature.Value;
            }
            Id = name.Id;
        }
        public override bool ManualAvailable =>
            MainFeature != null &&
            MainFeature.IsImplemented &&
            MainFeature.IsWritable;

        public override bool AutoAvailable => _autoSwitch != null && _autoSwitch.Enabled;

        public override bool Automatic
        {
            get => AutoAvailable && _autoSwitch.Value;
            set
            {
                // Setting the mode it already has does nothing; changing it while the switch is
                // disabled throws InvalidOperationException.
                if (_autoSwitch.Value != value)
                {
                    if (!AutoAvailable)
                        throw new InvalidOperationException();
                    _autoSwitch.Value = value;
                    SendAutoChangedEvent();
                    if (!value)
                    {
                        // Leaving auto mode re-reads the feature and raises Changed with equal old
                        // and new values, so listeners pick up whatever the feature now holds.
                        _actualValue = MainFeature.Value;
                        SendChangedEvent(new CameraPropertyChangedEventArgs(Value, Value));
                    }
                }
            }
        }

        protected abstract TInterfaceType ConvertValue(TFeatureType value);
        protected abstract TFeatureType ConvertValueBack(TInterfaceType value);

        public virtual TInterfaceType Minimum => ConvertValue(MainFeature.Minimum);

        public virtual TInterfaceType Maximum => ConvertValue(MainFeature.Maximum);

        public virtual TInterfaceType Default => default(TInterfaceType);

        public override TInterfaceType Value
        {
            get
            {
                BeforeReadValue();
                // Without a feature, the last cached value is converted instead.
                if(MainFeature != null)
                    _actualValue = MainFeature.Value;
                return ConvertValue(_actualValue);
            }
            set
            {
                if (AutoAvailable && Automatic)
                {
                    Logger.Verbose(VerboseType.Controls, () => "Ignoring property set on " + Name.DisplayName +
                                                              " because property is in auto mode");
                    return;
                }

                var targetFeatureValue = ConvertValueBack(value);
                // Both tests are needed when conversion is lossy: if two feature values map to one
                // interface value, the second test still skips a write that would not change what
                // is shown.
                if (MainFeature.Value.Equals(targetFeatureValue) || ConvertValue(MainFeature.Value).Equals(value))
                {
                    Logger.Verbose(VerboseType.Controls, () =>
                        $"Ignoring property set on {Name.DisplayName} because value of {MainFeature.Value} is already the target value of {targetFeatureValue}");
                    return;
                }
                BeforeValueChange(value);
                 MainFeature.Value = targetFeatureValue;
                AfterValueChange();
                // Stores what the feature reports after the write, so a later Refresh compares
                // against it rather than raising Changed again.
                _actualValue = MainFeature.Value;
            }
        }

        public virtual string ValueText => Value.ToString();

        public override void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public override void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        protected virtual void BeforeReadValue()
        {
        }

        public override void Refresh()
        {
            // The feature is refreshed first so the comparison below sees its current value.
            MainFeature?.Refresh();
            if (MainFeature != null)
            {
                var newValue = MainFeature.Value;
                if(!_actualValue.Equals(newValue))
                {
                    var eArgs = new CameraPropertyChangedEventArgs(_actualValue, newValue);
                    _actualValue = newValue;
                    SendChangedEvent(eArgs);
                }
            }
            base.Refresh();
        }

    }
}
