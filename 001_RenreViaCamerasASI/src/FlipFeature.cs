/*
 * Presents the camera's flip control as a four-entry choice list whose index is stored in the
 * control. The index doubles as a bit mask, with bit 1 meaning horizontal and bit 2 vertical, so
 * "Both" at index 3 sets both flags. SetFlags caches these flags for IsFlipH, IsFlipV and
 * GetFlipStatus, and the setter raises ValueChanged after writing the index.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.Features;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    class FlipFeature : FeatureBase, RenreVia.Base.PropertyControls.IEnumFeature
    {
        private readonly CameraControl _control;
        private readonly List<string> values = new List<string> { "None", "Horiz", "Vert", "Both" };
        private bool _horiz;
        private bool _vert;

        public event EventHandler<EventArgs> ValueChanged;

        public FlipFeature(CameraControl control) : base(RenreVia.Base.ControlNames.Flip)
        {
            _control = control;
            SetFlags(_control.Value);
        }

        public string Value
        {
            get
            {
                var i = _control.Value;
                // A control value outside 0 to 3 is reset to 0, so the getter always returns an
                // entry of the list, in that case "None".
                if (i < 0 || i >= values.Count)
                {
                    i = 0;
                    _control.Value = 0;
                }

                return values[i];
            }
            set
            {
                var i = values.IndexOf(value);
                _control.Value = i;
                SetFlags(i);
                OnValueChanged();
            }
        }

        private void SetFlags(int index)
        {
            _horiz = (index & 1) != 0;
            _vert = (index & 2) != 0;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return values;
        }

        public bool IsFlipH => _horiz;

        public bool IsFlipV => _vert;

        public Tuple<bool, bool> GetFlipStatus()
        {
            return Tuple.Create(_horiz, _vert);
        }

        protected virtual void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
