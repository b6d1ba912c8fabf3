/*
 * Turns a camera control into an Off/On choice whose list index is the control value. "On" is
 * offered only when the control is writeable with a range of exactly 0 to 1. Otherwise only "Off"
 * exists, and the feature is neither available nor writable.
 */
using System.Collections.Generic;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    class OnOffFeature : FeatureBase, RenreVia.Base.PropertyControls.IEnumFeature
    {
        private readonly CameraControl _control;
        private string _value;

        /// <summary>
        /// True for any value other than the first entry, "Off".
        /// </summary>
        public bool BoolValue => Value != _availableValues[0];

	    private readonly List<string> _availableValues = new List<string>();

        public OnOffFeature(PropertyName name, CameraControl control) : base(name)
        {
            _control = control;

            _availableValues.Add("Off");
            _value = "Off";
            if (control != null && control.Writeable)
            {
                if (control.MaxValue == 1 && control.MinValue == 0)
                {
                    _availableValues.Add("On");
                    _value = _availableValues[control.Value];
                }
            }
            IsWritable = _availableValues.Count > 1;
            IsAvailable = _availableValues.Count > 1;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // Unknown or unchanged values are ignored; an accepted value writes its list
                // index, 0 or 1, to the control.
                if(value != _value && _availableValues.Contains(value))
                {
                    _value = value;
                    _control.Value = _availableValues.IndexOf(value);
                }
            }
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }
    }
}
