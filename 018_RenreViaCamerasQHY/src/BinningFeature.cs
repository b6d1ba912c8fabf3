/*
 * Builds the list of binning modes the camera offers and holds the selected mode locally; the
 * Value setter sends nothing to the camera. The list always starts with 1x1. It adds 2x2, 3x3 and
 * 4x4 only when the camera reports the matching control and the colour-space control is not RAW16.
 * The list is rebuilt on each Refresh, and a selection that is no longer listed falls back to the
 * first entry, 1x1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.QHY
{
    class BinningFeature : FeatureBase, Base.PropertyControls.IEnumFeature
    {
        private readonly QHYSDK.Camera _camera;
        private readonly ColourSpacePropertyControl _colourPropertyControl;
        private List<string> _availableValues;
        private string _value;


        public BinningFeature(QHYSDK.Camera camera, ColourSpacePropertyControl colourPropertyControl) : base(ControlNames
            .Binning)
        {
            _camera = camera;
            _colourPropertyControl = colourPropertyControl;
            SetupValues();
        }

        private void SetupValues()
        {
            _availableValues = new List<string>();
            _availableValues.Add("1x1");
            // In RAW16 only 1x1 is offered.
            if (_colourPropertyControl.Value != "RAW16")
            {
                if (_camera.IsControlAvailable(QHYSDK.CONTROL_ID.CAM_BIN2X2MODE))
                {
                    _availableValues.Add("2x2");
                }

                if (_camera.IsControlAvailable(QHYSDK.CONTROL_ID.CAM_BIN3X3MODE))
                {
                    _availableValues.Add("3x3");
                }

                if (_camera.IsControlAvailable(QHYSDK.CONTROL_ID.CAM_BIN4X4MODE))
                {
                    _availableValues.Add("4x4");
                }
            }

            // On the first call _value is still null, so this step also sets the initial selection
            // to 1x1.
            if (!_availableValues.Contains(Value))
            {
                Value = _availableValues.First();
            }
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues;
        }

        /// <summary>
        /// The list depends on the colour-space value at the moment of the call, so a Refresh is
        /// what picks up a colour-space change.
        /// </summary>
        public override void Refresh()
        {
            SetupValues();
        }
    }
}
