/*
 * Switches the camera's TEC cooler option from an on/off feature that starts off. Each time
 * cooling is turned on, it re-sends the paired target temperature.
 */
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class CoolerOnOffFeature : SimpleOnOffFeature
    {
        private readonly PelroliaCam _cam;
        private readonly CoolerTargetFeature _coolerTargetFeature;

        public CoolerOnOffFeature(PelroliaCam cam, CoolerTargetFeature coolerTargetFeature) : base(ControlNames.Cooler, false)
        {
            _cam = cam;
            _coolerTargetFeature = coolerTargetFeature;
        }

        protected override void ValueChanged()
        {
            var b = BoolValue;
            _cam.SetOption(PelroliaCam.eOPTION.OPTION_TEC, b ? 1 : 0);
            if (b)
            {
                // The cached setpoint is sent after the TEC option, so enabling always pushes the
                // current target as well.
                _coolerTargetFeature.ApplyValue();
            }
        }

        /// <summary>
        /// Ensure that if the cam property shows it to be enabled, then it is
        /// </summary>
        internal void CheckProperlyEnabled()
        {
            // This only ever turns the cooler on; if the camera reads on while the feature is off,
            // it is left alone.
            if(BoolValue && _cam.GetOption(PelroliaCam.eOPTION.OPTION_TEC) == 0)
                _cam.SetOption(PelroliaCam.eOPTION.OPTION_TEC, 1);
        }
    }
}
