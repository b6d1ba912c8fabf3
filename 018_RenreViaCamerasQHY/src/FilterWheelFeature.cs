using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.QHY
{
    class FilterWheelFeature : FeatureBase, IEnumFeature
    {
        private readonly QHYSDK.Camera _camera;
        private readonly List<string> _rawValues;
        private readonly PersistedString _names = new PersistedString("Wheel.FilterNames.QHYOnCamera", "");
        private List<string> _availableValues;

        public FilterWheelFeature(QHYSDK.Camera camera) : base(ControlNames.FilterWheelPosition)
        {
            // Cameras with different wheels may expose different mappings of positions
            _rawValues = GetAvailablePositions(camera).ToList();
            // But we want to let the user override names
            if (!string.IsNullOrEmpty(_names.Value))
            {
                var parts = _names.Value.Split('^');
                // Saved names are used only if their count matches the slot count. Otherwise they
                // fall back to defaults.
                if (parts.Length == _rawValues.Count)
                {
                    _availableValues = parts.ToList();
                }
            }

            if (_availableValues == null)
            {
                // Default names are "Filter 1".."Filter N".
                _availableValues =
                    Enumerable.Range(1, _rawValues.Count).Select(x => string.Format($"Filter {x}")).ToList();
            }

            _camera = camera;
        }

        private static IEnumerable<string> GetAvailablePositions(QHYSDK.Camera camera)
        {
            var slots = (int) camera.GetControl(QHYSDK.CONTROL_ID.CONTROL_CFWSLOTSNUM);
            for (int i = 1; i <= slots; ++i)
            {
                yield return i.ToString();
            }
        }

        #region IEnumFeature Members

        public string Value
        {
            get
            {
                var pos = GetRawPosition();
                // An unrecognised or empty position gives IndexOf -1, in which case the raw
                // position is returned as is.
                var idx = _rawValues.IndexOf(pos);
                return idx >= 0 ? _availableValues[idx] : pos;
            }
            set { SetRawPosition(_rawValues[_availableValues.IndexOf(value)]); }
        }

        private void SetRawPosition(string value)
        {
            try
            {
                // Display name is 1-based from QHY SDK, our strings to/from it are too though
                var intVal = Int32.Parse(value) - 1;
                // But the SDK wants 0-based
                _camera.FilterWheelPosition = new string((char) ('0' + intVal), 1);
                Logger.Debug($"Set CFW Position to {intVal} (display={value}) successfully");
                // Polls every 100 ms up to 200 times, roughly 20 s, until the wheel reports the
                // requested position.
                for (int i = 0; i < 200; ++i)
                {
                    var check = GetRawPosition();
                    // Optimistically continue thinking the value has changed if it returns malformed data
                    if (check == value)
                        return;
                    Thread.Sleep(100);
                }

                Logger.Warn("Filterwheel did not move to requested position within 20s, giving up waiting.");
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Setting CFW Position to {value} (1 based)", null, true);
                throw;
            }
        }

        private string GetRawPosition()
        {
            // Raw position is all a weird mix of A-Z and 0-3 for no apparently obvious reason! 
            var pos = _camera.FilterWheelPosition;
            if (pos.Length > 0)
            {
                // Converts the first character to a 1-based string, e.g. '0' gives "1".
                return (pos[0] - '0' + 1).ToString();
            }

            return pos;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }

        #endregion

        public void UpdateFilterNames(List<string> newNames)
        {
            if (newNames.Count != _availableValues.Count)
                throw new ArgumentException("List of names is the wrong length");
            // The current slot index is kept so the wheel still points at the same physical slot
            // under its new name.
            var currIdx = _availableValues.IndexOf(Value);
            _availableValues = newNames;
            // Names are saved joined by '^', so a name containing '^' would break the count check
            // on the next load.
            _names.Value = string.Join("^", newNames);
            // This write goes through SetRawPosition and waits for the wheel, even though the
            // position is unchanged.
            Value = _availableValues[currIdx];
        }
    }
}
