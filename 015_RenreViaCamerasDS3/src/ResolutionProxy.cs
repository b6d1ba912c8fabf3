/*
 * Wraps a resolution property and passes most members through to a ResolutionThreadProxy built
 * around the given implementation, while keeping its own copy of the value string and three frame
 * sizes. RememberStuff refreshes that copy after construction, after Refresh and after each Value
 * set, and Value and the Get*Size methods read only the copy. Heights are stored as absolute
 * values. Changed is raised both when the inner object raises it and when a refresh finds that the
 * inner value differs from the copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.DS3
{
    internal class ResolutionProxy : IResolution
    {
        private readonly IResolution _impl;
        private string _value;
        private Size _size;
        private Size _sensorSize;
        private Size _maxBinnedSize;

        public ResolutionProxy(IResolution impl)
        {
            // Every member below goes through this wrapper, never through impl directly.
            _impl = new ResolutionThreadProxy(impl);

            // Inner changes are re-raised with the inner sender, while changes found by
            // RememberStuff use this proxy as sender.
            _impl.Changed += (sender, args) =>
            {
                Changed?.Invoke(sender, args);
            };
            // Seeding the copy first means the comparison in RememberStuff finds no difference
            // during construction.
            _value = _impl.Value;
            RememberStuff();
        }

        private void RememberStuff()
        {
            // On a difference the copy is updated before Changed is raised with the old value,
            // then the new one.
            if (_value != _impl.Value)
            {
                var e = new CameraPropertyChangedEventArgs(_value, _impl.Value);
                _value = _impl.Value;
                Changed?.Invoke(this, e);
            }

            _size = _impl.GetSize();
            // A reported size of 640 x -480 is cached as 640 x 480, and the width is kept as
            // reported.
            _size.Height = Math.Abs(_size.Height);
            _sensorSize = _impl.GetSensorSize();
            _sensorSize.Height = Math.Abs(_sensorSize.Height);
            _maxBinnedSize = _impl.GetMaxBinnedSize();
            _maxBinnedSize.Height = Math.Abs(_maxBinnedSize.Height);
        }

        public PropertyName Name => _impl.Name;

        public CommonPropertyIDs Id => _impl.Id;

        public bool Available => _impl.Available;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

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
            RememberStuff();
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

        public bool ManualAvailable => _impl.ManualAvailable;
        public bool AutoAvailable => _impl.AutoAvailable;

        public bool Automatic
        {
            get => _impl.Automatic;
            set => _impl.Automatic = value;
        }

        public event EventHandler<EventArgs> AutoChanged
        {
            add => _impl.AutoChanged += value;
            remove => _impl.AutoChanged -= value;
        }

        public IEnumerable<string> AvailableValues => _impl.AvailableValues;

        public event EventHandler<EventArgs> AvailableValuesChanged
        {
            add => _impl.AvailableValuesChanged += value;
            remove => _impl.AvailableValuesChanged -= value;
        }

        public string Value
        {
            get => _value;
            set
            {
                // If the inner object then reports a different value than the one set here,
                // RememberStuff raises Changed from the set value to the inner one.
                _value = value;
                _impl.Value = value;
                RememberStuff();
            }
        }

        public bool HasProperties => _impl.HasProperties;

        public string PropertiesButtonText => _impl.PropertiesButtonText;

        public void ShowProperties(IWin32Window parentWindow)
        {
            _impl.ShowProperties(parentWindow);
        }

        public bool CanAddNewValues => _impl.CanAddNewValues;

        public Size GetSize()
        {
            return _size;
        }

        public Size GetSensorSize()
        {
            return _sensorSize;
        }

        public Size GetMaxBinnedSize()
        {
            return _maxBinnedSize;
        }

        /// <summary>
        /// Always false, whatever the inner object reports.
        /// </summary>
        public bool DeviceIndependent => false;

        public int LoadOrder => _impl.LoadOrder;

        /// <summary>
        /// Returns the cached copy, not the inner object's string.
        /// </summary>
        public string ValueAsString => Value;
        public bool IsFromCamera { get => _impl.IsFromCamera; set => _impl.IsFromCamera = value; }
        public string BlocksProfileSaving() => _impl.BlocksProfileSaving();
    }
}
