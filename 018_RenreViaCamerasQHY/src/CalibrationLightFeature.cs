/*
 * Presents the GPS calibration LED as an "Off"/"On" choice. The LED is switched off at
 * construction so that the cached state matches the camera from the start.
 */
using System.Collections.Generic;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.QHY
{
    class CalibrationLightFeature : FeatureBase, IEnumFeature
    {
        private readonly QHYSDK.Camera _camera;
        private readonly List<string> _values;
        private int _value;

        public CalibrationLightFeature(QHYSDK.Camera camera) : base(new PropertyName("GPS Calibration LED"))
        {
            _camera = camera;
            _values = new List<string> {"Off", "On"};
            _value = 0;
            _camera.SetGPSCalibrationLED(false);
        }

        #region IEnumFeature Members

        public string Value
        {
            get => _values[_value == 0 ? 0 : 1];
            set
            {
                // Only the exact string "On" turns the LED on. Any other string, including null or
                // text with different casing, turns it off.
                _value = (value == _values[1] ? 1 : 0);
                _camera.SetGPSCalibrationLED(_value != 0);
            }
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        #endregion
    }
}
