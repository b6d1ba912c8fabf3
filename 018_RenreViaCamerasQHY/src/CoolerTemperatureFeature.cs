/*
 * Target cooler temperature as a plain integer camera control. Resend writes the value currently
 * held to the camera again.
 */
using RenreVia.Base;

namespace RenreVia.Cameras.QHY
{
    class CoolerTemperatureFeature : IntFeature
    {
        public CoolerTemperatureFeature(QHYSDK.Camera camera) : base(ControlNames.TargetTemperature, camera,
            QHYSDK.CONTROL_ID.CONTROL_COOLER)
        {
        }

        public void Resend()
        {
            SetValue(Value);
        }
    }
}
