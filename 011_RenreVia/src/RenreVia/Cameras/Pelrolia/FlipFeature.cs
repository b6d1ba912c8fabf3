/*
 * Presents the camera's horizontal and vertical flip flags as one four-way choice, reading the
 * flags live from the camera rather than caching them.
 */
using System;
using System.Collections.Generic;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class FlipFeature : ConditionallyAvailableFeature, IEnumFeature
    {
        private readonly PelroliaCam _cam;
        private readonly List<string> _values;

        public FlipFeature(PelroliaCam cam, Func<bool> isAvailable) : base(ControlNames.Flip, isAvailable)
        {
            _cam = cam;
            _values = new List<string> { "None", "Horiz", "Vert", "Both" };
        }

        public string Value
        {
            get
            {
                var h = _cam.HFlip;
                var v = _cam.VFlip;
                // The list position packs the flags as bits: horizontal adds 1 and vertical adds
                // 2, so both set gives 3, "Both".
                return _values[(h ? 1 : 0) + (v ? 2 : 0)];
            }
            set
            {
                // Each bit of the position drives one flag; for example, "Vert" at position 2
                // clears HFlip and sets VFlip.
                var ix = _values.IndexOf(value);
                _cam.HFlip = (ix & 1) != 0;
                _cam.VFlip = (ix & 2) != 0;

                // The event is raised on every set, even when the flags end up unchanged.
                OnValueChanged();
            }
        }

        public bool IsFlipH => _cam.HFlip;
        
        public bool IsFlipV => _cam.VFlip;

        

        public event EventHandler<EventArgs> ValueChanged;

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        protected virtual void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
