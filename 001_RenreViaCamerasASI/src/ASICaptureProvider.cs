/*
 * Plugs ASI cameras into the simple capture pipeline: it wraps each device tag in an
 * ASICameraProxy and takes the save colour space from the current device's proxy.
 */
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    public class ASICaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "ZWO ASI Cameras";

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new ASICameraProxy(dtd);
        }

        protected override ColourSpaceId GetSaveColourSpaceId()
        {
            // The current device must be an ASICameraProxy, or the cast yields null.
            return (ImageProvider.CurrentDevice as ASICameraProxy).GetResolvedColourSpace();
        }
    }
}
