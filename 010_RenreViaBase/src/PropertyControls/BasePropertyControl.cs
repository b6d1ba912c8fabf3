/*
 * Provides the shared base for property controls that wrap a camera feature. Derived classes
 * bracket each value change with BeforeValueChange and AfterValueChange. The first may stop a
 * running preview and records the old value. The second raises Changed with the old and new values
 * and restarts the preview if it had been stopped. The two share _restartPreview and _oldValue, so
 * they must be called as a pair and in that order.
 */
namespace RenreVia.Base.PropertyControls
{
    using Features;
    using System;
    using System.IO;
    using Utilities;

    public abstract class BasePropertyControl<TInterfaceType, TFeature> : IBasePropertyControl where TFeature:IFeatureBase
    {
        private readonly Interfaces.IPreviewControl _previewControl;
        /// <summary>
        /// Set by BeforeValueChange only when it stopped the preview, and cleared again by
        /// AfterValueChange.
        /// </summary>
        private bool _restartPreview;
        private TInterfaceType _oldValue;

        public abstract TInterfaceType Value { get; set; }

        public abstract void WriteValue(TextWriter tw);
        public abstract void ReadValue(string s);
        public abstract bool StopPreviewWhenChanging { get; }

        public TFeature MainFeature { get; }

        private bool _enabled = true;

        protected BasePropertyControl(PropertyName name, TFeature mainFeature, Interfaces.IPreviewControl previewControl)
        {
            Name = name;
            MainFeature = mainFeature;
            _previewControl = previewControl;
            Id = name.Id;
        }

        public virtual int LoadOrder { get; set; }

        /// <summary>
        /// True only when the feature exists and reports itself available, implemented and
        /// readable; writability is not checked here.
        /// </summary>
        public virtual bool Available => MainFeature != null && MainFeature.IsAvailable && MainFeature.IsImplemented && MainFeature.IsReadable;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public PropertyName Name { get; protected set; }

        public CommonPropertyIDs Id { get; set; }

        public virtual void Initialize()
        {
        }

        protected virtual void BeforeValueChange(object newValue)
        {
            _restartPreview = false;
            if (StopPreviewWhenChanging && _previewControl.Previewing)
            {
                _restartPreview = true;
                _previewControl.StopPreview(String.Format("changing {0} from {1} to {2}", Name.CanonicalName, Value, newValue));
            }
            // This snapshot is what Changed and any startup error report as the old value.
            _oldValue = Value;
        }

        protected virtual void AfterValueChange()
        {
            var args = new CameraPropertyChangedEventArgs(_oldValue, Value);
            Changed?.Invoke(this, args);
            if (_restartPreview)
            {
                // Cleared before starting, so a start that throws does not leave a stale restart
                // request for the next change.
                _restartPreview = false;
                try
                {
                    _previewControl.StartPreview();
                }
                catch (Exception e)
                {
                    // A failed restart goes to the preview control along with the property name
                    // and both values, and is not rethrown to the caller.
                    _previewControl.ReportStartupError(Name, _oldValue.ToString(), Value.ToString(), e);
                }
            }
        }

        public void SendAutoChangedEvent()
        {
            AutoChanged?.Invoke(this, null);
        }

        public void SendChangedEvent(CameraPropertyChangedEventArgs args)
        {
            Changed?.Invoke(this, args);
        }

        protected static long EnsureValid(long value, IIntFeature feature)
        {
            // Snaps the value down onto Minimum + k*Step, e.g. Minimum 10, Step 4, value 23 gives
            // 13/4 = 3 and a result of 22. A Step below 1 counts as 1, and Maximum is not applied.
            var a = value - feature.Minimum;
            var d = Math.Max(1, feature.Step);
            return (a / d) * d + feature.Minimum;
        }

        public virtual void Refresh()
        {
        }

        public void ApplyValue()
        {
            // Writes nothing and raises no error unless the feature is available, implemented and
            // writable.
            if(MainFeature.IsAvailable)
            if (MainFeature.IsImplemented)
            if(MainFeature.IsWritable)
                MainFeature.ApplyValue();
        }

        public virtual string ToolTip { get; set; }

        public virtual bool ManualAvailable => true;

        public virtual bool AutoAvailable => false;

        public virtual bool Automatic
        {
            get => false;
            set => throw new NotImplementedException();
        }

        public event EventHandler<EventArgs> AutoChanged;
        public virtual bool Enabled => _enabled;

        public void SetEnabled(bool value)
        {
            // The args are built before the field changes so they hold the old and new flag;
            // Changed is raised even when the flag stays the same.
            var eArgs = new CameraPropertyChangedEventArgs(_enabled, value);
            _enabled = value;
            SendChangedEvent(eArgs);
        }

        public virtual bool DeviceIndependent => false;

        public virtual string ValueAsString => Value?.ToString();

        public bool IsFromCamera { get; set; }

        public virtual bool NeedsAttention => false;

        public virtual string BlocksProfileSaving()
        {
            return null;
        }
    }
}
