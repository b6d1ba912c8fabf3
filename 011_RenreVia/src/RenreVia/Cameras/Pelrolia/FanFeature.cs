/*
 * Maps fan speed choices to the camera's fan option by their position in the list. The list holds
 * the values of a plain on/off feature, with "Slow" inserted at position 1 when the camera reports
 * more than one speed. While the cooler feature is on, any change forces the last choice. The
 * option is written only once the camera has started.
 */
using System.Collections.Generic;
using System.Linq;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal sealed class FanFeature : EnumFeature
    {
        private readonly PelroliaCam _cam;
        private readonly CoolerOnOffFeature _coolerOnOffFeature;

        public FanFeature(PelroliaCam cam, int maxFanSpeed, CoolerOnOffFeature coolerOnOffFeature) :
            base(ControlNames.Fan, GetOptions(maxFanSpeed))
        {
            _cam = cam;
            _coolerOnOffFeature = coolerOnOffFeature;
            // Runs the change logic once at construction, so the cooler rule applies and, if the
            // camera has started, the fan option is sent.
            ValueChanged();
        }

        private static IEnumerable<string> GetOptions(int maxFanSpeed)
        {
            var options = new SimpleOnOffFeature(ControlNames.Fan).GetAvailableValues().ToList();
            //Insert a slow setting if the cam supports more than just an on/off
            if (maxFanSpeed > 1)
                options.Insert(1, "Slow");

            return options;
        }

        public override void Refresh()
        {
            var ix = _cam.GetOption(PelroliaCam.eOPTION.OPTION_FAN);
            // Camera indexes outside the list are ignored rather than indexed.
            if (ix < 0 || ix >= GetAvailableValues().Count())
                return;

            Value = GetAvailableValues().ToList()[ix];
        }

        protected override void ValueChanged()
        {
            // Setting Value here re-enters the change logic, which is how the forced choice
            // reaches the camera.
            if (_coolerOnOffFeature?.BoolValue == true)
                Value = GetAvailableValues().Last();

            if (_cam != null && _cam.Started)
                _cam?.SetOption(PelroliaCam.eOPTION.OPTION_FAN, GetAvailableValues().ToList().IndexOf(Value));
        }

        public void Update()
        {
            ValueChanged();
        }
    }
}
