/*
 * Adds value, range and auto/manual handling to a camera property feature, with T choosing
 * absolute control for double and integer control otherwise. Initialize reads the property and
 * forces manual mode, then reads the limits and lets the subclass fill Minimum, Maximum and Value.
 * Every write is a read-modify-write: fetch the property, change one part, set it back. The cached
 * value is reapplied whenever the property is switched on or returned to manual.
 */
using System;
using RenreVia.Base.PropertyControls;
using FlyCapture2Managed;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.PointGrey
{
    internal abstract class PGFeatureBase<T> : PGFeatureBase, IBoolSwitch
    {
        private T _value;
        private bool _autoAvailable;
        private bool _isAuto;

        
        protected PGFeatureBase(PropertyName name, ManagedCameraBase cam, PropertyType propType, Func<bool> enableFunc = null) : base(name, cam, propType, enableFunc)
        {
        }


        public T Minimum { get; protected set; }
        public T Maximum { get; protected set; }

        public T Value
        {
            get => _value;
            set
            {
                // The camera is written before the cache, so a failed write leaves _value
                // unchanged.
                SetValue(value);
                _value = value;
            }
        }

        private void SetValue(T value)
        {
            CameraProperty prop = _camera.GetProperty(_propType);
            ApplyValueToProperty(prop, value);
            _camera.SetProperty(prop);
        }

        public bool Enabled { get; protected set; }

        public override void Refresh()
        {
            Initialize();
        }

        protected abstract void SetupMaxMinValue(CameraPropertyInfo info, CameraProperty prop);
        protected abstract void ApplyValueToProperty(CameraProperty prop, T value);

        protected void Initialize()
        {
            CameraProperty prop = _camera.GetProperty(_propType);
            // Availability needs both the camera's present flag and the enable predicate.
            IsAvailable = prop.present && _enableFunc();

            if (IsAvailable)
            {
                prop.absControl = typeof(T) == typeof(double);
                // Switching to manual mode here; _isAuto is reset to match once the write succeeds.
                prop.autoManualMode = false;

                try
                {
                    _camera.SetProperty(prop);
                }
                catch (Exception ex)
                {
                    // There is one fallback: a failure in absolute mode is retried once in
                    // relative mode, and a failure there, or any failure in relative mode,
                    // propagates.
                    if (prop.absControl)
                    {
                        Logger.Info($"Failed to set property {Name} to absolute mode, retrying in relative mode");
                        prop.absControl = false;
                        _camera.SetProperty(prop);
                    }
                    else
                    {
                        Logger.Error(ex, $"Failed to initialize property {Name} ({prop.type})", null, true);
                        throw;
                    }
                }

                _isAuto = false;

                CameraPropertyInfo info = _camera.GetPropertyInfo(_propType);
                _autoAvailable = info.autoSupported;
                // Subclasses assign Value here, which writes the camera's current reading back
                // through SetValue.
                SetupMaxMinValue(info, prop);
            }
        }

        public override void TryEnable(bool b)
        {
            CameraProperty prop = _camera.GetProperty(_propType);
            CameraPropertyInfo info = _camera.GetPropertyInfo(_propType);
            if (info.present && info.onOffSupported)
            {
                prop.onOff = b;
                // Reapplies the cached value, so switching on does not keep whatever value the
                // camera currently holds.
                ApplyValueToProperty(prop, _value);
                _camera.SetProperty(prop);
            }
        }

        bool IBoolSwitch.Value
        {
            get => _isAuto;
            set
            {
                if (value != _isAuto)
                {
                    CameraProperty prop = _camera.GetProperty(_propType);
                    prop.autoManualMode = value;
                    // On return to manual the cached value is reapplied; switching to auto leaves
                    // the value to the camera.
                    if (!value)
                    {
                        ApplyValueToProperty(prop, _value);
                    }

                    _camera.SetProperty(prop);
                    _isAuto = value;
                }
            }
        }

        /// <summary>
        /// Reflects autoSupported as read by the last Initialize.
        /// </summary>
        bool IBoolSwitch.Enabled => _autoAvailable;
    }
}
