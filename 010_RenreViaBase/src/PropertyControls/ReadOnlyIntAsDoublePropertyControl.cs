/*
 * Shows a double property control as read-only and always automatic. Almost every member forwards
 * to the wrapped control, but Value has no setter, ManualAvailable is false and Automatic cannot
 * be changed.
 */
using System;
using System.IO;

namespace RenreVia.Base.PropertyControls
{
    public class ReadOnlyIntAsDoublePropertyControl : IDoubleReadOnlyPropertyControl, IAutoCapable
    {
        /// <summary>
        /// Set only in the constructor; every forwarded member reads through it.
        /// </summary>
        private IDoublePropertyControl _impl;

        public ReadOnlyIntAsDoublePropertyControl(IDoublePropertyControl impl)
        {
            _impl = impl;
        }

        public PropertyName Name => _impl.Name;

        public CommonPropertyIDs Id => _impl.Id;

        public bool Available => _impl.Available;

        /// <summary>
        /// Handlers go straight onto the wrapped control, so events arrive with whatever sender it
        /// passes, not this wrapper.
        /// </summary>
        public event EventHandler<CameraPropertyChangedEventArgs> Changed { add => _impl.Changed += value; remove => _impl.Changed -= value; }

        public void Initialize()
        {
            _impl.Initialize();
        }

        public void WriteValue(TextWriter tw)
        {
            _impl.WriteValue(tw);
        }

        public void ReadValue(string value)
        {
            _impl.ReadValue(value);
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

        public string ToolTip => _impl.ToolTip;

        public bool Enabled => _impl.Enabled;

        public void SetEnabled(bool value)
        {
            _impl.SetEnabled(value);
        }

        public bool DeviceIndependent => _impl.DeviceIndependent;

        public int LoadOrder => _impl.LoadOrder;

        public string ValueAsString => _impl.ValueAsString;

        public bool IsFromCamera {
            get => _impl.IsFromCamera;
            set => _impl.IsFromCamera = value;
        }

        public string BlocksProfileSaving()
        {
            return _impl.BlocksProfileSaving();
        }

        public string ValueText => _impl.ValueText;

        /// <summary>
        /// Read-only here; writes must go through the wrapped control.
        /// </summary>
        public double Value => _impl.Value;

        public double Minimum => _impl.Minimum;

        public double Maximum => _impl.Maximum;

        /// <summary>
        /// Manual control is never offered, while auto is always reported as on.
        /// </summary>
        public bool ManualAvailable => false;

        public bool AutoAvailable => true;

        /// <summary>
        /// Always reports true, and any attempt to set it throws InvalidOperationException.
        /// </summary>
        public bool Automatic { get => true; set => throw new InvalidOperationException(); }

        /// <summary>
        /// Raised only through OnAutoChanged, which derived classes can call.
        /// </summary>
        public event EventHandler<EventArgs> AutoChanged;

        protected virtual void OnAutoChanged()
        {
            AutoChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
