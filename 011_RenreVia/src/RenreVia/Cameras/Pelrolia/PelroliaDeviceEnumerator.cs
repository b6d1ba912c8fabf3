/*
 * Lists Pelrolia cameras as DeviceTagData entries, renaming two known raw display names, and
 * answers device-info queries. Info comes from the current capture provider's open device when
 * there is one; otherwise the camera is opened briefly, read and closed while the provider's
 * open/close lock is held, so the two are not opening it at once. A private lock serialises these
 * queries with capture-provider creation.
 */
namespace RenreVia.Cameras.Pelrolia
{
    using PInvoke.Pelrolia;
    using RenreVia.Base;
    using RenreVia.Base.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PelroliaDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override IEnumerable<DeviceTagData> GetDevices()
        {
            // Names and tags are built lazily, as the returned sequence is enumerated.
            return PelroliaCam.Enum().Select(MakeDTD);
        }

        private readonly object _lock = new object();

        private DeviceTagData MakeDTD(PelroliaCam.Instance cam)
        {
            return new DeviceTagData() { DeviceEnumerator = this, DeviceName = UpdateName(cam.displayname), DeviceTag = cam };
        }

        public override DeviceInfo GetDeviceInfo(DeviceTagData dtd)
        {
            lock (_lock)
            {
                var di = PelroliaCaptureProvider.Instance?.GetDeviceInfo();
                if (di != null)
                    return di;
                try
                {
                    //If the current capture provider is for the same device, then no need to lock the provider as it will destroy
                    // the capture device
                    PelroliaCaptureProvider.Instance?.EnterOpenCloseLock();
                    PelroliaCam cam = new PelroliaCam();
                    // DeviceTag must hold the PelroliaCam.Instance set by MakeDTD; any other type
                    // makes this cast throw, and the finally block still releases the provider
                    // lock.
                    var instance = ((PelroliaCam.Instance)dtd.DeviceTag);
                    if (cam.Open(instance))
                    {
                        di = new DeviceInfo()
                        {
                            SerialNumber = cam.SerialNumber,
                            ProductionDate = cam.ProductionDate,
                            Name = dtd.DeviceName
                        };
                        cam.Close();
                        return di;
                    }
                    // A failed open yields null rather than an exception, and the lock is still
                    // released in finally.
                    return null;
                }
                finally
                {
                    PelroliaCaptureProvider.Instance?.ExitOpenCloseLock();
                }
            }
        }

        public override BrandingInfo GetBrandingInfo()
        {
            return new BrandingInfo(s => s == "en-GB" ? 2 : 1)
            {
                SiteUrl = "https://www.camera-vendor.example/home.php",
                ResourceUri = "pelrolia.png"
            };
        }

        private static string UpdateName(string displayname)
        {
            // Unlisted names pass through unchanged.
            switch (displayname)
            {
                case "GCMOS01200KPB":
                    return "Pelrolia-GP120C";
                case "GCMOS01200KMB":
                    return "Pelrolia-GP120M";
                default:
                    return displayname;
            }
        }

        public override string ProviderDescription => "Pelrolia Cameras";

        public override ICaptureProvider CreateCaptureProvider()
        {
            // The constructor sets the static PelroliaCaptureProvider.Instance, which
            // GetDeviceInfo reads under this same lock.
            lock (_lock)
            {
                return new PelroliaCaptureProvider();
            }
        }
    }
}
