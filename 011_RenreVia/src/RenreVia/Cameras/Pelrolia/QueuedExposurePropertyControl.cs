/*
 * Wraps another exposure property and caches the requested value, so reads return what was asked
 * for at once. Writes to the wrapped property go through a RateLimitedAction, and nearly every
 * other member forwards to the wrapped property. Change events come from two paths: the Value
 * setter raises Changed directly, and the wrapped property's Changed is passed on only while the
 * action is not in progress. Initialize, Refresh and ReadValue copy the wrapped value back into
 * the cache.
 */
using System;
using System.IO;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class QueuedExposurePropertyControl : IDoubleExposureProperty
    {
        private readonly IDoubleExposureProperty _doubleExposurePropertyImplementation;
        private double _value;
        /// <summary>
        /// Created with TimeSpan.Zero as its interval; every wrapped write from the Value setter
        /// goes through it.
        /// </summary>
        private RateLimitedAction _rlaAction = new RateLimitedAction(TimeSpan.Zero);

        public QueuedExposurePropertyControl(IDoubleExposureProperty doubleExposurePropertyImplementation)
        {
            _doubleExposurePropertyImplementation = doubleExposurePropertyImplementation;

            // Hook into the changed event so our own can eventually be raised, as we are bypassing it when updating t he underlying value
            _doubleExposurePropertyImplementation.Changed += _doubleExposurePropertyImplementation_Changed;
        }

        private void _doubleExposurePropertyImplementation_Changed(object sender,
            CameraPropertyChangedEventArgs e)
        {
            // Skipping while InProgress keeps the wrapped property's event from repeating the one
            // the Value setter already raised for the same change.
            if (!_rlaAction.InProgress)
                OnChanged(e);
        }

        /// <summary>
        /// Identity, limits and display settings come from the wrapped property unchanged.
        /// </summary>
        public PropertyName Name => _doubleExposurePropertyImplementation.Name;

        public CommonPropertyIDs Id => _doubleExposurePropertyImplementation.Id;

        public bool Available => _doubleExposurePropertyImplementation.Available;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public void Initialize()
        {
            _doubleExposurePropertyImplementation.Initialize();

            // Reads the wrapped value, so the cache starts in line with the camera.
            _value = _doubleExposurePropertyImplementation.Value;
        }

        public void WriteValue(TextWriter tw)
        {
            _doubleExposurePropertyImplementation.WriteValue(tw);
        }

        public void ReadValue(string value)
        {
            _doubleExposurePropertyImplementation.ReadValue(value);
            // Routing through Value updates the cache and raises Changed when the loaded value
            // differs. It also queues the same value back to the wrapped property.
            Value = _doubleExposurePropertyImplementation.Value;
        }

        public void Refresh()
        {
            _doubleExposurePropertyImplementation.Refresh();
            // As in ReadValue, a differing value both updates the cache and is sent back through
            // the rate-limited action.
            Value = _doubleExposurePropertyImplementation.Value;
        }

        public void ApplyValue()
        {
            // Uses the wrapped property's own value; the cached value is not sent here.
            _doubleExposurePropertyImplementation.ApplyValue();
        }

        public bool StopPreviewWhenChanging => _doubleExposurePropertyImplementation.StopPreviewWhenChanging;

        public string ToolTip => _doubleExposurePropertyImplementation.ToolTip;

        public bool Enabled => _doubleExposurePropertyImplementation.Enabled;

        public void SetEnabled(bool value)
        {
            _doubleExposurePropertyImplementation.SetEnabled(value);
        }

        public bool DeviceIndependent => _doubleExposurePropertyImplementation.DeviceIndependent;
        public int LoadOrder => _doubleExposurePropertyImplementation.LoadOrder;
        /// <summary>
        /// Both get and set pass through, and nothing is cached here.
        /// </summary>
        public bool IsFromCamera { get => _doubleExposurePropertyImplementation.IsFromCamera; set => _doubleExposurePropertyImplementation.IsFromCamera = value; }
        public string BlocksProfileSaving() => _doubleExposurePropertyImplementation.BlocksProfileSaving();
        public string ValueAsString => _doubleExposurePropertyImplementation.ValueAsString;
        public string ValueText => _doubleExposurePropertyImplementation.ValueText;
        public bool ManualAvailable => _doubleExposurePropertyImplementation.ManualAvailable;
        public bool AutoAvailable => _doubleExposurePropertyImplementation.AutoAvailable;

        public bool Automatic
        {
            get => _doubleExposurePropertyImplementation.Automatic;
            set => _doubleExposurePropertyImplementation.Automatic = value;
        }

        /// <summary>
        /// Subscriptions attach straight to the wrapped property, so that property raises these
        /// events itself.
        /// </summary>
        public event EventHandler<EventArgs> AutoChanged
        {
            add => _doubleExposurePropertyImplementation.AutoChanged += value;
            remove => _doubleExposurePropertyImplementation.AutoChanged -= value;
        }

        public double Minimum => _doubleExposurePropertyImplementation.Minimum;

        public double Maximum => _doubleExposurePropertyImplementation.Maximum;

        public double Default => _doubleExposurePropertyImplementation.Default;

        public double Value
        {
            get => _value;
            set
            {
                // oldValue is the cached request, so the event args report the previous request,
                // not the camera's current setting.
                var oldValue = Value;
                if (oldValue != value)
                {
                    // Cache the value we want, rather than getting what the underlying value is doing. Otherwise if we keep
                    // sending the old value through, our interpolation in the Pan and Tilt filter will constantly reset
                    // back to the old value and just jitter along between that and the interpolated value rather than
                    // progressing along the interpolation.
                    _value = value;

                    
                    // Rate limit the calls to the underlying camera, as setting the shutter value is rather expensive.
                    _rlaAction.Do(() =>
                        _doubleExposurePropertyImplementation.Value = value);
                    // Raised at once with the cached old and new values, independent of when the
                    // wrapped write runs.
                    OnChanged(new CameraPropertyChangedEventArgs(oldValue, value));
                }
            }
        }

        public double? TryParse(string text)
        {
            return _doubleExposurePropertyImplementation.TryParse(text);
        }

        public bool Logarithmic => _doubleExposurePropertyImplementation.Logarithmic;

        public double DisplayScaling => _doubleExposurePropertyImplementation.DisplayScaling;

        /// <summary>
        /// An alias of Value, so it shares the caching, rate limiting and event.
        /// </summary>
        public double ExposureMs
        {
            get => Value;
            set => Value = value;
        }

        public RawExposureValueType ExposureValueType => _doubleExposurePropertyImplementation.ExposureValueType;
        
        public double ResolutionMs => _doubleExposurePropertyImplementation.ResolutionMs;

        /// <summary>
        /// Raises this wrapper's Changed with itself as sender, both from the Value setter and when
        /// forwarding wrapped changes.
        /// </summary>
        protected virtual void OnChanged(CameraPropertyChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }
}
