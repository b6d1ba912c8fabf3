using System;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Pelrolia
{
    /// <summary>
    /// Exposure in microseconds, which 900 * 1000 * 1000 for 900 s shows.
    /// </summary>
    internal sealed class ExposureIntFeature : IntFeatureBase
    {
        private readonly PelroliaCam _cam;
        private long _value;

        public ExposureIntFeature(PelroliaCam cam) : base(ControlNames.Exposure, () => true)
        {
            _cam = cam;

            // Ensure the Auto Exposure flag is cleared before we start to change the cam's value
            _cam.AutoExpoEnable = false;

            Initialize(cam.GetExpTimeRange());

            //if cam is trigger capable, then allow setting longer expos than the default SDK max of 2s (limit to =/=15m to be consistent with Nyx)
            if ((cam.Id.model.flag & PelroliaCam.eFLAG.FLAG_TRIGGER_SOFTWARE) != 0)
            {
                Logger.Info("Pelrolia Trigger Mode detected - enabling exposures up to 900s");
                // 900 s given in microseconds.
                Maximum = 900 * 1000 * 1000;
            }

            _value = _cam.ExpoTime;
        }

        public override long Value
        {
            get => _value;
            set
            {
                if (value != _value)
                {
                    // Before handlers run, then the value is applied, then After handlers;
                    // DontSendValue lasts for one change only and is cleared here.
                    var e = new GenericEventArgs<long>(value);
                    BeforeExposureChanged?.Invoke(this, e);
                    ApplyValue(value);
                    DontSendValue = false;
                    AfterExposureChanged?.Invoke(this, e);
                }
            }
        }

        public event EventHandler<GenericEventArgs<long>> BeforeExposureChanged;
        public event EventHandler<GenericEventArgs<long>> AfterExposureChanged;
        public bool DontSendValue { get; set; }

        public override void ApplyValue()
        {
            ApplyValue(_value);
        }
        private void ApplyValue(long value)
        {
            // While DontSendValue is set, only the cached value changes and the camera is not
            // written.
            if (!DontSendValue)
            {
                _cam.ExpoTime = (uint)value;
                // Real-time mode is turned on only for exposures over 200000 µs (0.2 s).
                _cam.RealTime = value > 200000;
            }
            _value = value;
        }

        /// <summary>
        /// Only updates the cache, for values set by auto exposure; nothing is sent to the camera.
        /// </summary>
        public void SetAutoValue(double d)
        {
            _value = (long)d;
        }
    }
}
