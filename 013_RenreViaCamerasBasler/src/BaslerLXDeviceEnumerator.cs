/*
 * Lists Basler devices under the LX provider description, adds an LX suffix to each device name,
 * and hands out LxProvider instances as the capture provider.
 */
using static PylonC.NETSupportLibrary.DeviceEnumerator;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.Basler
{
    public class BaslerLXDeviceEnumerator : OldBaslerEnumerator
    {
        public override string ProviderDescription => ProviderDescriptions.BaslerLX;

        protected override string MakeName(Device d)
        {
            // Example: a device named "Cam1" is listed as "Cam1 (LX Mode)".
            return d.Name + " (LX Mode)";
        }

        public override ICaptureProvider CreateCaptureProvider()
        {
            return new LxProvider();

        }
    }
}
