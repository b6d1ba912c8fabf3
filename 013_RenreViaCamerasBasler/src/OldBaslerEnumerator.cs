/*
 * Lists Basler cameras for a device menu. The pylon enumeration runs on a background thread while
 * the calling thread keeps pumping window messages. Each found device is wrapped in a
 * DeviceTagData that points back to this enumerator. Raw enumeration results sit in static fields
 * shared by every instance and are reused for two seconds.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using PylonC.NETSupportLibrary;
using System.Windows.Forms;
using Device = PylonC.NETSupportLibrary.DeviceEnumerator.Device;

namespace RenreVia.Cameras.Basler
{
    public class OldBaslerEnumerator : SimpleDeviceEnumerator
    {
        static List<Device> _cachedDevices;
        static DateTime _deviceCacheTime;

        /// <summary>
        /// Rebuilt on each GetDevices call and filled by the worker thread; the caller reads it
        /// only after that thread has ended.
        /// </summary>
        List<DeviceTagData> _menuList;

        public override IEnumerable<DeviceTagData> GetDevices()
        {
            Logger.LogStart();
            _menuList = new List<DeviceTagData>();

            Thread enumThd = new Thread(EnumDevices);
            enumThd.Name = "Enumerate Basler Devices";
            enumThd.IsBackground = true;
            enumThd.Start();
            // Joining for 1 ms and then calling DoEvents keeps the UI responsive; the loop exits
            // only once enumeration finishes, so the returned list is final.
            while (enumThd.IsAlive)
            {
                enumThd.Join(1);
                System.Windows.Forms.Application.DoEvents();
            }

            Logger.LogEnd();
            return _menuList;
        }

        private void EnumDevices()
        {
            try
            {
                foreach (Device d in GetEnumeratedDevices())
                {
                    var operation = MakeDeviceMenuItem(d);
                    _menuList.Add(operation);
                    Logger.Debug("Found Basler device : " + operation.DeviceName);
                }

            }
            catch (TypeInitializationException) { }
            catch (Exception ex)
            {
                Logger.Error(ex, "Enumerating Basler Devices");
            }
        }

        static IEnumerable<Device> GetEnumeratedDevices()
        {
            if (_cachedDevices != null)
            {
                var diff = DateTime.UtcNow - _deviceCacheTime;
                // Example: a list cached at 0 s is reused by a call at 1.5 s, but a call at 2 s
                // enumerates again.
                if (diff.TotalSeconds < 2) //cache time in seconds
                {
                    return _cachedDevices;
                }
            }
            _cachedDevices = DeviceEnumerator.EnumerateDevices();
            _deviceCacheTime = DateTime.UtcNow;
            return _cachedDevices;
        }

        /// <summary>
        /// Do not make DeviceTagData objects in this class, ALWAYS call this method.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private DeviceTagData MakeDeviceMenuItem(Device d)
        {
            return new DeviceTagData()
            {
                DeviceEnumerator = this,
                DeviceTag = d,
                DeviceName = MakeName(d)
            };
        }

        /// <summary>
        /// Subclasses can override this to change the menu text; by default it is the device's own
        /// name.
        /// </summary>
        protected virtual string MakeName(Device d)
        {
            return d.Name;
        }

        public override BrandingInfo GetBrandingInfo()
        {
            return null;
        }

        public override string ProviderDescription
        {
            get { return ProviderDescriptions.Basler; }
        }

        public override ICaptureProvider CreateCaptureProvider()
        {
            return new CaptureProvider();
        }
    }
}
