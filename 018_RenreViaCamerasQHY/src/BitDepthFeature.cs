/*
 * Offers the camera's transfer bit depths as string choices, built once in the constructor. The
 * feature counts as available only when the camera has the transfer-bit control and its reported
 * maximum is above 8. The list then holds "8", the reported minimum and the reported maximum, with
 * duplicates skipped. The current camera value is added as well, shown as "8" when it reads 0.
 * Value is a plain property, so setting it sends nothing to the camera.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.QHY
{
    class BitDepthFeature : FeatureBase, IEnumFeature
    {
        private readonly QHYSDK.Camera _camera;
        private readonly List<string> _availableValues = new List<string>();
        public BitDepthFeature(QHYSDK.Camera camera) : base(ControlNames.BitDepth)
        {
            _camera = camera;
            IsAvailable = _camera.IsControlAvailable(QHYSDK.CONTROL_ID.CONTROL_TRANSFERBIT) &&
                          _camera.GetControlMinMaxStep(QHYSDK.CONTROL_ID.CONTROL_TRANSFERBIT).Item2 > 8.0;
            if (IsAvailable)
            {
                // For example, a minimum of 8 and a maximum of 16 give the list "8", "16", because
                // the second "8" is skipped.
                var mmdValue = _camera.GetControlMinMaxStep(QHYSDK.CONTROL_ID.CONTROL_TRANSFERBIT);
                _availableValues.Add("8");
                AddIfNotPresent(mmdValue.Item1.ToString());
                AddIfNotPresent(mmdValue.Item2.ToString());
            }

            var currValue = _camera.GetControl(QHYSDK.CONTROL_ID.CONTROL_TRANSFERBIT).ToString();
            if (currValue == "0")
            {
                // 8-bit is a here a 0, but odd things happen if there's a 0 in the list of supported values
                currValue = "8";
            }

            // This runs even when the feature is unavailable, so the list is never empty and Value
            // is always one of its entries.
            AddIfNotPresent(currValue);
            Value = currValue;
        }

        private void AddIfNotPresent(string newval)
        {
            if (!_availableValues.Contains(newval))
            {
                _availableValues.Add(newval);
            }
        }

        public string Value { get; set; }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }
    }
}
