/*
 * Exposes the AMPV camera control both as an "On"/"Off" choice and as a boolean auto switch, and
 * both are backed by one integer feature. A manual choice is sent as its list index plus one
 * (On=1, Off=2), and auto is the integer 0. _value keeps the manual choice even while auto is
 * active, so turning auto off sends that choice again.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.QHY
{
    class AmpVFeature : FeatureBase, IEnumFeature, IBoolSwitch
    {
        private readonly QHYSDK.Camera _camera;
        private readonly IIntFeature _baseFeature;
        private readonly List<string> _values = new List<string>();
        private string _value;

        public AmpVFeature(QHYSDK.Camera camera) : base(ControlNames.Ampv)
        {
            _camera = camera;
            _baseFeature =
                new IntFeature(ControlNames.Ampv, _camera, QHYSDK.CONTROL_ID.CONTROL_AMPV);
            _values.Add("On");
            _values.Add("Off");
            _value = _values[0];
            var bfVal = _baseFeature.Value;
            Logger.Info($"Initializing AMPV, current camera value is {bfVal}");
            if (bfVal > 0)
            {
                // Camera value 1 selects "On" and 2 selects "Off". A value of 0 means auto and
                // leaves the default "On" as the remembered manual choice.
                _value = _values[(int) bfVal - 1];
            }
        }

        #region IEnumFeature Members

        string IEnumFeature.Value
        {
            get => _value;
            set
            {
                _value = value;
                var intVal = GetIntTargetValue();
                Logger.Info($"Setting AMPV to {value}, sending {intVal} to SDK");
                _baseFeature.Value = intVal;
            }
        }

        public new bool Enabled => true;

        public IEnumerable<string> GetAvailableValues() => _values;

        #endregion

        #region IBoolSwitch

        bool IBoolSwitch.Value
        {
            // True whenever the camera integer is 0, whatever _value holds.
            get => _baseFeature.Value == 0;
            set
            {
                if (value)
                {
                    Logger.Info($"Setting AMPV to AUTO:{value}, sending {0} to SDK");
                    _baseFeature.Value = 0;
                    // Need to force exposure to be resent
                    var currExp = _camera.GetControl(QHYSDK.CONTROL_ID.CONTROL_EXPOSURE);
                    _camera.SetControl(QHYSDK.CONTROL_ID.CONTROL_EXPOSURE, currExp);
                }
                else
                {
                    var intVal = GetIntTargetValue();
                    Logger.Info($"Setting AMPV to AUTO:{value}, sending {intVal} to SDK");
                    _baseFeature.Value = intVal;
                }
            }
        }

        #endregion

        private long GetIntTargetValue()
        {
            // For example, "Off" at index 1 gives 2. A string that is not in the list gives
            // IndexOf -1, so 0 would be sent.
            return _values.IndexOf(_value) + 1;
        }
    }
}
