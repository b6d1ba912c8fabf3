/*
 * Wraps a double property control as an exposure property. The wrapped value is kept in raw units
 * chosen by ExposureValueType, and ExposureMs converts to and from milliseconds. Changed and
 * AutoChanged from the wrapped control are raised again with this wrapper as the sender.
 * BeforeChange is raised here before each write through Value or ExposureMs. Typed text is parsed
 * as seconds or milliseconds and returned in raw units.
 */
using System;

namespace RenreVia.Base.PropertyControls
{
    public class ExposureDoublePropertyControl : IDoubleExposureProperty
    {
        private readonly IDoublePropertyControl _impl;

        public ExposureDoublePropertyControl(IDoublePropertyControl impl, RawExposureValueType exposureValueType, double resolutionMs)
        {
            ResolutionMs = resolutionMs;
            _impl = impl;
            ExposureValueType = exposureValueType;
            // Both handlers are attached in the constructor, so events arrive only after the
            // wrapped control has been passed in.
            _impl.Changed += ImplOnChanged;
            _impl.AutoChanged += _impl_AutoChanged;
        }

        private void _impl_AutoChanged(object sender, EventArgs e)
        {
            // Raised again with this wrapper as sender and null event arguments.
            AutoChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Blocks only the forwarded Changed event; BeforeChange still fires on writes.
        /// </summary>
        public bool DontSendChangedEvent { get; set; }

        private void ImplOnChanged(object sender, CameraPropertyChangedEventArgs eventArgs)
        {
            // The original event arguments are passed on unchanged.
            if (!DontSendChangedEvent)
                Changed?.Invoke(this, eventArgs);
        }

        public virtual int LoadOrder => 0;
        public PropertyName Name => _impl.Name;
        /// <summary>
        /// Always reports Exposure, whatever Id the wrapped control has.
        /// </summary>
        public CommonPropertyIDs Id => CommonPropertyIDs.Exposure;
        public bool Available => _impl.Available;
        public event EventHandler<CameraPropertyChangedEventArgs> Changed;
        public event EventHandler<CameraPropertyChangedEventArgs> BeforeChange;

        public void Initialize()
        {
            _impl.Initialize();
        }

        public void WriteValue(System.IO.TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        public void Refresh()
        {
            _impl.Refresh();
        }

        public void ApplyValue()
        {
            _impl.ApplyValue();
        }

        public bool StopPreviewWhenChanging => _impl.StopPreviewWhenChanging;

        public bool ManualAvailable => _impl.ManualAvailable;

        public bool AutoAvailable => _impl.AutoAvailable;

        public bool Automatic { get => _impl.Automatic; set => _impl.Automatic = value; }

        public double Minimum => _impl.Minimum;

        public double Maximum => _impl.Maximum;

        public double Default => _impl.Default;

        public double Value { get => _impl.Value;
            set
            {
                // BeforeChange carries the old and new values in raw units and is raised before
                // the wrapped value is written.
                OnBeforeChange(new CameraPropertyChangedEventArgs(_impl.Value, value));
                _impl.Value = value;
            }
        }

        public double ExposureMs
        {
            get => ValueToMs(_impl.Value);
            // The millisecond value is converted to raw units first, so BeforeChange also gets raw
            // values: 5 ms with a microsecond type reports 5000 as the new value.
            set
            {
                var newValue = MsToValue(value);
                var oldValue = _impl.Value;
                OnBeforeChange(new CameraPropertyChangedEventArgs(oldValue, newValue));
                _impl.Value = newValue;
            }
        }

        /// <summary>
        /// Milliseconds to raw units: times 1000 for microseconds, unchanged for milliseconds,
        /// divided by 1000 for the seconds types, so 250 ms becomes 0.25. An enum value not handled
        /// here throws ArgumentOutOfRangeException.
        /// </summary>
        private double MsToValue(double value)
        {
            switch(ExposureValueType)
            {
                case RawExposureValueType.MicroSeconds:
                    return value * 1000;
                case RawExposureValueType.MilliSeconds:
                    return value;
                case RawExposureValueType.Seconds:
                case RawExposureValueType.SecondsBackedByDirectShow:
                    return value / 1000.0;
                case RawExposureValueType.DirectShow:
                    throw new NotImplementedException();
            }
            throw new ArgumentOutOfRangeException();
        }
        /// <summary>
        /// Inverse of MsToValue: a raw 0.25 with a seconds type gives 250 ms, and a raw 2000 in
        /// microseconds gives 2 ms.
        /// </summary>
        private double ValueToMs(double value)
        {
            switch (ExposureValueType)
            {
                case RawExposureValueType.MicroSeconds:
                    return value / 1000;
                case RawExposureValueType.MilliSeconds:
                    return value;
                case RawExposureValueType.Seconds:
                case RawExposureValueType.SecondsBackedByDirectShow:
                    return value * 1000;
                case RawExposureValueType.DirectShow:
                    throw new NotImplementedException();
            }
            throw new ArgumentOutOfRangeException();
        }


        public bool Logarithmic => _impl.Logarithmic;

        public double DisplayScaling => _impl.DisplayScaling;
        /// <summary>
        /// Switches to seconds above 1500 ms, while ValueText switches only above 2500 ms, so 2000
        /// ms shows as seconds here and as milliseconds in ValueText.
        /// </summary>
        public virtual string ToolTip => ExposureMs > 1500 ? "{0:F1} s".Subst(ExposureMs / 1000.0) : "{0:F2} ms".Subst(ExposureMs);

        public RawExposureValueType ExposureValueType { get; }

        public double ResolutionMs { get; }

        public string ValueText
        {
            get
            {
                // Uses the same 2500 ms limit as TryParse, so text without a unit is read in the
                // unit last shown.
                return ExposureMs > 2500 ? $"{(ExposureMs/1000).GetValueText()} s" : $"{ExposureMs.GetValueText()} ms";
            }
        }

        public double? TryParse(string text)
        {
            // Trimmed and lower-cased so "20 MS" is read as milliseconds; "ms" must be tested
            // before "s", because it also ends in "s".
            text = text.Trim().ToLower();
            if (text.EndsWith("ms"))
            {
                text = text.Substring(0, text.Length - 2);
                return ParseMsString(text);
            }

            if (text.EndsWith("s"))
            {
                text = text.Substring(0, text.Length - 1);
                return ParseSString(text);
            }

            // Text with no unit follows the current display. With the exposure above 2500 ms, "2"
            // means 2 s; otherwise it means 2 ms.
            return ExposureMs > 2500 ? ParseSString(text) : ParseMsString(text);
        }

        /// <summary>
        /// Seconds are scaled to milliseconds and then to raw units; text that will not parse gives
        /// null.
        /// </summary>
        private double? ParseSString(string text)
        {
            var x = text.ParseDouble();
            return x.HasValue ? MsToValue(x.Value * 1000) : (double?)null;
        }

        private double? ParseMsString(string text)
        {
            var x = text.ParseDouble();
            return x.HasValue ? MsToValue(x.Value) : (double?)null;
        }

        public event EventHandler<EventArgs> AutoChanged;
        /// <summary>
        /// Always true; nothing here ever disables the control.
        /// </summary>
        public bool Enabled => true;

        public void SetEnabled(bool value)
        {
            throw new NotImplementedException();
        }

        public bool DeviceIndependent => false;

        /// <summary>
        /// Gives the raw value, not milliseconds, using double.ToString with the current culture.
        /// </summary>
        public virtual string ValueAsString => Value.ToString();

        public bool IsFromCamera { 
            get => _impl.IsFromCamera;
            set => _impl.IsFromCamera = value;
        }

        public string BlocksProfileSaving()
        {
            return null;
        }

        protected virtual void OnBeforeChange(CameraPropertyChangedEventArgs e)
        {
            BeforeChange?.Invoke(this, e);
        }
    }
}
