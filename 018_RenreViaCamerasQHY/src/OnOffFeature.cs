/*
 * Exposes a camera control as a two-choice list, mapping raw zero to the first label and any other
 * raw value to the second.
 */
using System.Collections.Generic;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.QHY
{
    internal class OnOffFeature : FeatureBase, IEnumFeature
    {
        private readonly Camera _camera;
        private readonly CONTROL_ID _controlId;
        private readonly List<string> _values;
        private int _value;

        public OnOffFeature(Camera camera, CONTROL_ID controlId, PropertyName name, 
            string zeroVal = "Off", string oneVal = "On") : base(name)
        {
            _camera = camera;
            _controlId = controlId;
            IsAvailable = _camera.IsControlAvailable(_controlId);
            _values = new List<string>() { zeroVal, oneVal };
            _value = (int)_camera.GetControl(controlId);
            // The GPS control's cached state starts as off whatever the camera reports.
            if (controlId == CONTROL_ID.CAM_GPS) _value = 0;
        }

        public string Value
        {
            get => _values[(_value == 0) ? 0 : 1];
            set
            {
                // Any string other than the second label is written as 0.
                _value = (value == _values[1]) ? 1 : 0;
                _camera.SetControl(_controlId, _value);
            }
        }

        /// <summary>
        /// True only for raw 1, so a raw 2 shows the second label yet reads false here.
        /// </summary>
        public bool BoolValue => _value == 1;
        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }
    }
}
