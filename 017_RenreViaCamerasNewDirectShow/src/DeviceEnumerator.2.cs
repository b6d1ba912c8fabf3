using System.Collections.Generic;
using System.Linq;
using DirectShowLib;
using System.Runtime.InteropServices.ComTypes;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public class DeviceEnumerator
    {
        readonly ICaptureProvider _captureProvider;

        public DeviceEnumerator(ICaptureProvider captureProvider)
        {
            _captureProvider = captureProvider;
        }

        /// <summary>
        /// Enumerates a list of DirectShow VideoInputDeviceCategory and returns the names
        /// </summary>
        /// <remarks>
        /// Returns a list of DeviceTagData objects that will be used to populate the parent menu control
        /// Each item is tagged with the device path used to add the device later.
        /// </remarks>
        /// <returns>A list of DeviceTagData, each entry holds a devicePath and the MenuItem text</returns>
        public IEnumerable<DeviceTagData> GetDeviceMenuItems()
        {
            var cameras = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            var result = new List<DeviceTagData>();
            var nameFixer = new DeviceNameFixer();
            foreach (var camera in cameras)
            {
                // Devices that report no friendly name are left out of the menu.
                if (camera.Name != null)
                {
                    Tracer.Trace(LogLevel.Verbose, "Adding device : " + camera.Name + " to menu");

                    var name = nameFixer.FixDeviceName(camera.Name);

                    // The device path is kept as the tag because it is what GetCaptureFilter and
                    // GetDeviceName look the device up by later.
                    var tag = new DeviceTagData
                    {
                        DeviceTag = camera.DevicePath,
                        CaptureProvider = _captureProvider,
                        DeviceName = name
                    };

                    result.Add(tag);
                }
            }

            return result;
        }

        static DsDevice GetMatchingDevice(string devicePath)
        {
            // Re-enumerates the video input category on every call and matches the device path
            // exactly, so a path that is no longer present gives null.
            return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).FirstOrDefault(device => device.DevicePath == devicePath);
        }

        public static string GetDeviceName(string devicePath)
        {
            return GetMatchingDevice(devicePath)?.Name;
        }

        public static IBaseFilter GetCaptureFilter(string devicePath)
        {
            var device = GetMatchingDevice(devicePath);

            // A device that has gone since the menu was built returns null instead of throwing.
            if (device == null) return null;

            object comObj;
            var guid = typeof(IBaseFilter).GUID;
            // Binding through the moniker with the IBaseFilter interface id creates the capture
            // filter object for this device, ready to add to a graph.
            device.Mon.BindToObject(null, null, ref guid, out comObj);
            return (IBaseFilter)comObj;
        }
    }
}
