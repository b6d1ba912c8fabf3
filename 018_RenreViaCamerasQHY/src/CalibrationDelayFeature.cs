/*
 * Integer feature for one GPS calibration delay, the end delay or the start delay as chosen by
 * isEnd, and every assigned value is pushed straight to the camera. The range is fixed at
 * 1000–20000 for the end delay and 0–15000 for the start delay. The constructor assigns the
 * minimum, so the camera receives a setting as soon as the feature is built.
 */
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.QHY
{
    class CalibrationDelayFeature : FeatureBase, IIntFeature
    {
        private readonly QHYSDK.Camera _camera;
        private readonly bool _isEnd;
        private long _value;

        public CalibrationDelayFeature(QHYSDK.Camera camera, PropertyName name, bool isEnd) : base(name)
        {
            _camera = camera;
            _isEnd = isEnd;
            Minimum = isEnd ? 1000 : 0;
            Maximum = isEnd ? 20000 : 15000;
            Value = Minimum;
        }

        #region IValueFeature<long> Members

        public long Minimum { get; }

        public long Maximum { get; }

        public long Value
        {
            get => _value;
            set
            {
                _value = value;
                // The second SDK argument is 0 when the value equals Minimum and 40 otherwise.
                // Values are not clamped to Minimum or Maximum here.
                if (_isEnd)
                    _camera.SetGPSCalibEnd((uint) _value, _value == Minimum ? 0 : 40);
                else
                    _camera.SetGPSCalibStart((uint) _value, _value == Minimum ? 0 : 40);
            }
        }

        public long Step => 1;

        #endregion
    }
}
