/*
 * Capture provider for Basler cameras that builds a BaslerCameraProxy from the chosen
 * DeviceTagData and reports the same description as the enumerator.
 */
using PylonC.NETSupportLibrary;
using RenreVia.Base;

namespace RenreVia.Cameras.Basler
{
    internal class NewBaslerCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription
        {
            get
            {
                return "Basler Cameras";
            }
        }

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new BaslerCameraProxy(dtd);
        }
    }
}
