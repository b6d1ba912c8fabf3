/*
 * Registers ASCOM cameras with the simple capture framework under the description "ASCOM Cameras",
 * building one camera proxy per device tag.
 */
using RenreVia.Base;


namespace RenreVia.Cameras.ASCOM
{
    public class NewAscomCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription
        {
            get
            {
                return "ASCOM Cameras";
            }
        }

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new NewCameraProxy(dtd);
        }
    }
}
