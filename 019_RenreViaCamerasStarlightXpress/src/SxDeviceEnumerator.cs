/*
 * Lists attached SX cameras by opening the SDK, reading each handle's model, naming it and closing
 * the handle again. Each entry's tag holds the model and an occurrence number so SXCameraProxy can
 * find the same camera later. CreateCaptureProvider supplies the provider that builds that proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Cameras.StarlightXpress.SDK;
using RenreVia.Cameras.User;

namespace RenreVia.Cameras.StarlightXpress
{
    public class SxDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override string ProviderDescription => "StarlightXpress Cameras";
        public override ICaptureProvider CreateCaptureProvider()
        {
            return new SXCaptureProvider();
        }

        public override IEnumerable<DeviceTagData> GetDevices()
        {
            List<DeviceTagData> toReturn = new List<DeviceTagData>();
            IntPtr[] camHandles = new IntPtr[20];
            SxSDKAccess.sxOpen(camHandles);
            var nameCounter = new Dictionary<string, int>();

            foreach (IntPtr hCam in camHandles.Where(x => x != IntPtr.Zero))
            {
                int deviceModel = SxSDKAccess.SxGetCameraModel(hCam);
                string name = sxModelLookup.LookupModelName(deviceModel);
                
                // Repeated names get a suffix from the second one on, so two cameras with the same
                // name become the bare name and the name with #2.
                if (nameCounter.ContainsKey(name))
                {
                    nameCounter[name]++;
                }
                else
                {
                    nameCounter[name] = 1;
                }

                int count = nameCounter[name];
                if (count > 1)
                    name = $"{name} #{count}";
                // The tag is count + model * 65536, so the second camera of model 5 gives 327682.
                toReturn.Add(new DeviceTagData()
                {
                    DeviceEnumerator = this,
                    DeviceName = name,
                    DeviceTag = (count + deviceModel * 65536)
                });
                // Each handle is closed after its model is read; SXCameraProxy opens the SDK again
                // and finds the camera by its tag.
                SxSDKAccess.sxClose(hCam);
            }

            return toReturn;
        }

        public override BrandingInfo GetBrandingInfo()
        {
            return new BrandingInfo((x)=>1) {
                SiteUrl = "https://www.sxccd.com/",
                ResourceUri = "sx_logo.png",
              };
        }
        
    }
}
