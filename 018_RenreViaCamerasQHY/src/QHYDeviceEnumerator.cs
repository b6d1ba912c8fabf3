using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.QHY
{
    public class QHYDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override string ProviderDescription => "QHY Cameras";

        public override ICaptureProvider CreateCaptureProvider()
        {
            return new QHYCaptureProvider();
        }

        public override IEnumerable<DeviceTagData> GetDevices()
        {
            // The finder runs through remoting. Both selectors pass each found string through
            // unchanged, so the name and the tag start as the same raw ID.
            var devices = GetDevicesByRemoting(typeof(QHYCameraFinder), "FindCameras", s => s, (s, i) => s).ToList();
            
            // QHY SDK returns the camera 'ID' string, e.g. QHY183M-abcd, not a friendly name
            // here, we discard any trailing text after the last -
            foreach (var dev in devices)
            {
                dev.DeviceName = dev.DeviceName.Substring(0, dev.DeviceName.LastIndexOf("-"));
            }

            // Devices with the same name will cause problems, use the ID from the SDK as the name instead
            foreach (var group in devices.GroupBy(x => x.DeviceName))
            {
                // Renaming waits until every name is trimmed, so clashes are judged on trimmed
                // names. Every member of a clashing group gets its raw ID, not just the later
                // ones.
                if (group.Count() > 1)
                {
                    foreach (var dev in group)
                    {
                        dev.DeviceName = dev.DeviceTag.ToString();
                    }
                }
            }

            return devices;
        }

        public override BrandingInfo GetBrandingInfo()
        {
            // Culture names starting with "zh" select 2; every other culture selects 1.
            return new BrandingInfo(s => s.StartsWith("zh") ? 2 : 1)
            {
                ResourceUri = "qhy_logo.png",
                SiteUrl = "http://qhyccd.com/",
            };
        }
    }
}
