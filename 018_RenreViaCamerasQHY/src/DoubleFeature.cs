using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.QHY
{
    class DoubleFeature : FeatureBase, IDoubleFeature
    {
        private readonly QHYSDK.Camera _camera;
        private readonly QHYSDK.CONTROL_ID _id;
        private double _value;
        private readonly int _scaleFactor;

        /// <summary>
        /// Wraps a floating-point SDK control. Exposure is converted from SDK microseconds to
        /// milliseconds, e.g. 50000 becomes 50.
        /// </summary>
        public DoubleFeature(PropertyName name, QHYSDK.Camera camera, QHYSDK.CONTROL_ID id) : base(name)
        {
            _camera = camera;
            _id = id;
            IsAvailable = _camera.IsControlAvailable(PresenceIndicationControl(id));
            // If the control is unavailable, range, value and scale all stay 0.
            if (!IsAvailable)
                return;
            var mmd = _camera.GetControlMinMaxStep(RangeIndicationControl(id));
            _scaleFactor = id == QHYSDK.CONTROL_ID.CONTROL_EXPOSURE ? 1000 : 1; // us in SDK
            Minimum = mmd.Item1 / _scaleFactor;
            Maximum = mmd.Item2 / _scaleFactor;
            _value = _camera.GetControl(id) / _scaleFactor;
            // Fall back to a sensible exposure range if the SDK reports an empty one
            if (Minimum == 0 && Maximum == 0 && id == QHYSDK.CONTROL_ID.CONTROL_EXPOSURE)
            {
                // The range is 0.001 ms up to 600000 ms (10 minutes). Setting Value here also
                // writes 50 ms to the camera.
                Minimum = 0.001;
                Maximum = 600000;
                Value = 50;
            }
        }

        // Cameras give us range indications for CURTEMP if the cooler is on, but we want to show
        // fixed ranges even when it's off
        private static QHYSDK.CONTROL_ID RangeIndicationControl(QHYSDK.CONTROL_ID id)
        {
            return id == QHYSDK.CONTROL_ID.CONTROL_CURTEMP ? QHYSDK.CONTROL_ID.CONTROL_COOLER : id;
        }

        // But will hide the controls until they know the cooler is supported
        private static QHYSDK.CONTROL_ID PresenceIndicationControl(QHYSDK.CONTROL_ID id)
        {
            return id == QHYSDK.CONTROL_ID.CONTROL_CURTEMP ? QHYSDK.CONTROL_ID.CONTROL_COOLER : id;
        }

        #region IValueFeature<double> Members

        public double Minimum { get; }

        public double Maximum { get; }

        public double Value
        {
            get => _value;
            set
            {
                // The value is scaled back to SDK units before sending, and is cached only after
                // SetControl returns.
                _camera.SetControl(_id, value * _scaleFactor);
                _value = value;
            }
        }

        public override void Refresh()
        {
            _value = _camera.GetControl(_id) / _scaleFactor;
        }

        #endregion
    }
}
