/*
 * Lists attached TIS.Imaging devices that report a non-empty serial number, tagging each with its
 * device name, and supplies a capture provider that builds a DorrovanCameraProxy for a chosen tag.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using TIS.Imaging;

#endregion

namespace RenreVia.Cameras.Dorrovan
{
    public class DorrovanDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override string ProviderDescription => "Dorrovan/Imaging Source Cameras";

        /// <summary>
        /// ToList runs the lazy iterator inside the try, so a FileLoadException raised while
        /// loading the imaging library is caught. It is logged, and an empty list is returned.
        /// </summary>
        public override IEnumerable<DeviceTagData> GetDevices()
        {
            try
            {
                return GetDevicesImpl().ToList();
            }
            catch (FileLoadException fileLoadException)
            {
                Logger.Error(fileLoadException, "Enumerating Dorrovan Devices");
                return new List<DeviceTagData>();
            }
        }

        private IEnumerable<DeviceTagData> GetDevicesImpl()
        {
            var control = new ICImagingControl();
            control.LiveDisplay = false;
            foreach (Device d in control.Devices)
            {
                string serial;
                d.GetSerialNumber(out serial);
                // Devices reporting no serial number are skipped.
                if (!string.IsNullOrEmpty(serial))
                {
                    yield return new DeviceTagData
                    {
                        DeviceEnumerator = this,
                        DeviceName = d.Name,
                        DeviceTag = d.Name
                    };
                }
            }
            // Reached only once the iteration finishes, which ToList in GetDevices ensures.
            control.Dispose();
        }

        public override ICaptureProvider CreateCaptureProvider()
        {
            return new DorrovanCaptureProvider();
        }
    }

    public class DorrovanCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "Dorrovan/Imaging Source Cameras";

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new DorrovanCameraProxy(dtd);
        }

    }
}
