/*
 * Holds a string-choice feature: a private copy of the allowed values plus the current selection,
 * which starts at the first value. Setting a different value runs the virtual ValueChanged hook.
 * Replacing the list keeps the selection if it is still present; otherwise the selection falls
 * back to the first new value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class EnumFeature : FeatureBase, IEnumFeature
    {
        readonly List<string> _availableValues;
        string _value;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public EnumFeature(PropertyName name, IEnumerable<string> values) : base(name)
        {
            _availableValues = new List<string>(values);
            // A single choice hides the feature, unless it is colour space, resolution or output
            // format.
            IsAvailable = _availableValues.Count > 1 || IsCriticalProperty(name);
            // Runs the overridable ValueChanged before any subclass constructor body; an empty
            // list leaves Value null and makes no call.
            Value = _availableValues.FirstOrDefault();
        }

        static bool IsCriticalProperty(PropertyName name)
        {
            return name == ControlNames.ColourSpace || 
                name == ControlNames.Resolution || 
                name == ControlNames.OutputFormat;
        }

        public string Value
        {
            get => _value;
            set
            {
                // An unchanged string skips the hook.
                if (_value == value) return;
                _value = value;
                ValueChanged();
            }
        }

        protected virtual void ValueChanged()
        {
            
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }
        public void UpdateAvalialableValues(IEnumerable<string> newValues)
        {
            // Availability is not recomputed here, and an empty new list resets Value to null.
            _availableValues.Clear();
            _availableValues.AddRange(newValues);
            if (!_availableValues.Contains(Value))
                Value = _availableValues.FirstOrDefault();
        }
    }
}
