/*
 * Lists DirectShow video input devices for a menu, tagging each with its device path, and later
 * resolves a path back to a device to read its name or bind a capture filter. GetDeviceMenuItems
 * passes every enumerated name through one DeviceNameFixer so repeated names come out distinct.
 * The device path, not the adjusted name, is the key that GetMatchingDevice compares against a
 * fresh enumeration. CreateCaptureProvider builds a new T on each call.
 */
using System.Collections.Generic;
using System.Linq;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// A simple device enumerator, which wraps the GetCaptureDevices method which this was originally a refactoring of
    /// </summary>
    public class DeviceEnumerator<T> : IDeviceEnumerator where T : ICaptureProvider, new()
    {
        public DeviceEnumerator(string providerName)
        {
            ProviderDescription = providerName;
        }
        /// <summary>
        /// Gets the devices available from DirectShow
        /// </summary>
        /// <returns>The friendly names of the available devices</returns>
        public IEnumerable<DeviceTagData> GetDeviceMenuItems()
        {
            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            var list = new List<DeviceTagData>();
            // One fixer per enumeration keeps the duplicate counts local to this list, so a second
            // camera with the same name becomes "(#2)" here.
            var nameFixer = new DeviceNameFixer();
            foreach (var device in devices)
            {
                var safeDevName = device.Name;
                // Devices with a null name are skipped, so the fixer's unnamed fallback is never
                // reached from this loop.
                if (safeDevName == null)
                    continue; // Has to have a name
                safeDevName = nameFixer.FixDeviceName(safeDevName);
                var info = new DeviceTagData
                {
                    DeviceTag = device.DevicePath,
                    DeviceEnumerator = this,
                    DeviceName = safeDevName
                };
                list.Add(info);
            }
            return list;
        }

        static DsDevice GetMatchingDevice(string devicePath)
        {
            var devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            // Devices are re-enumerated on every lookup; a path that is no longer present gives
            // null, which GetDeviceName returns as the name.
            return devices.FirstOrDefault(device => device.DevicePath == devicePath);
        }
        public static string GetDeviceName(string devicePath)
        {
            return GetMatchingDevice(devicePath)?.Name;
        }
        public static IBaseFilter GetCaptureFilter(string devicePath)
        {
            var device = GetMatchingDevice(devicePath);
            if (device == null)
            {
                Logger.Warn("No device matching " + devicePath + " found.");
                return null;
            }
            var filterId = typeof(IBaseFilter).GUID;
            // Binds the device moniker to its IBaseFilter; the result code is not checked, only
            // whether an object came back.
            device.Mon.BindToObject(null, null, ref filterId, out var obj);
            if (obj == null)
            {
                Logger.Warn("BindToObject failed for " + devicePath);
            }
            // When binding gave no object this returns null after the warning.
            return (IBaseFilter)obj;
        }

        public virtual IEnumerable<DeviceTagData> GetDevices()
        {
            return GetDeviceMenuItems();
        }

        public BrandingInfo GetBrandingInfo()
        {
            return null;
        }

        public DeviceInfo GetDeviceInfo(DeviceTagData dtd)
        {
            return null;
        }

        public string ProviderDescription { get; }

        public bool IsDirectDriver { get { return false; } }

        public ICaptureProvider CreateCaptureProvider()
        {
            return new T();
        }

        public void Dispose()
        {
        }
    }
}
