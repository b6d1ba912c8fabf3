/*
 * Capture provider for SX cameras whose one job is to turn a device tag from the enumerator into
 * an SXCameraProxy.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Cameras.User;

namespace RenreVia.Cameras.StarlightXpress
{
    public class SXCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "StarlightXpress Cameras";

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new SXCameraProxy(dtd);
        }
    }
}
