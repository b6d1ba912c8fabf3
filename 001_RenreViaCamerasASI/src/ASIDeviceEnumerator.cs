/*
 * Plugs ASI cameras into the host's device enumeration, branding and capture-provider creation,
 * with discovery handed to ASICameraFinder.FindCameras.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.ASI
{
    public class ASIDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override IEnumerable<DeviceTagData> GetDevices()
        {
            // Each found entry is a ';'-separated string: field 1 goes to the first selector and
            // field 0 is parsed as an int, so "3;Cam" gives "Cam" and 3; an entry with fewer than
            // two fields throws.
            return GetDevices(() => new ASICameraFinder().FindCameras(), "FindCameras", s => s.Split(';')[1],
                (s, i) => int.Parse(s.Split(';')[0]));
        }

        public override BrandingInfo GetBrandingInfo()
        {
            return new BrandingInfo(
                s => s.StartsWith("zh") ? 2 : 1)
            {
                SiteUrl = "http://www.alvara.com/",
                ResourceUri = "ZWO_LOGO.png"
            };
        }

        public override DeviceInfo GetDeviceInfo(DeviceTagData dtd)
        {
            return null;
        }

        public override string ProviderDescription
        {
            get { return "ZWO ASI Cameras"; }
        }

        public override ICaptureProvider CreateCaptureProvider()
        {
            return new ASICaptureProvider();
        }
    }
}
