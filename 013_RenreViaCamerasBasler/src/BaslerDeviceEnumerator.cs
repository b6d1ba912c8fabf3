/*
 * Lists Basler cameras for a device menu and supplies the capture provider that opens them.
 * GetDevices runs the enumeration on a background thread and pumps the Windows Forms message loop
 * until that thread ends, so the UI keeps responding. The worker takes the static lock from
 * BaslerEnumeratorBase and reads a device list that is reused for two seconds across calls. It
 * wraps each device in a DeviceTagData whose tag is the library device and whose name comes from
 * the overridable MakeName.
 */
using System;
using System.Collections.Generic;
using PylonC.NETSupportLibrary;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.Basler
{
    public class BaslerDeviceEnumerator: BaslerEnumeratorBase
    {      
        /// <summary>
        /// Rebuilt on each GetDevices call and filled by the worker thread; the caller reads it
        /// only after the thread has ended.
        /// </summary>
        private List<DeviceTagData> _menuList;


        public override string ProviderDescription
        {
            get
            {
                return "Basler Cameras";
            }
        }

        
        public override ICaptureProvider CreateCaptureProvider()
        {
            return new NewBaslerCaptureProvider();
        }

        public override IEnumerable<DeviceTagData> GetDevices()
        {
            Logger.LogStart();
            _menuList = new List<DeviceTagData>();

            System.Threading.Thread enumThread = new System.Threading.Thread(EnumDevices);
            enumThread.Name = "Enumerate Basler Devices";
            enumThread.IsBackground = true;
            enumThread.Start();
            // Joins for 1 ms at a time and runs DoEvents between waits, so the calling UI thread
            // keeps handling messages during a slow enumeration.
            while (enumThread.IsAlive)
            {
                enumThread.Join(1);
                System.Windows.Forms.Application.DoEvents();                
            }
            Logger.LogEnd();
            return _menuList;
        }

        void EnumDevices()
        {
            try
            {
                lock (_lock)
                {
                    // An exception stops this loop, and devices already added stay in the list
                    // that GetDevices returns.
                    foreach (var found in GetEnumeratedDevices())
                    {
                        var menuItem = MakeDeviceMenuItem(found);
                        _menuList.Add(menuItem);
                        Logger.Debug("Found Basler device : " + menuItem.DeviceName);
                        
                    }
                }
            }
            catch (TypeInitializationException)
            {
                //Driver not installed, so nothing to see here, folks
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Enumerating Basler Devices");
            }
        }

        private static IEnumerable<DeviceEnumerator.Device> GetEnumeratedDevices()
        {
            //Only enumerate at most every 2s even if we get multiple calls
            if (_cachedDevices != null && (DateTime.UtcNow - _deviceCacheTime).TotalSeconds < 2)
            {
                // A list fetched less than two seconds ago is reused: calls at 0.0 s and 1.5 s
                // share one enumeration, and a call at 2.1 s enumerates again.
                return _cachedDevices;
            }
            _cachedDevices = DeviceEnumerator.EnumerateDevices();
            _deviceCacheTime = DateTime.UtcNow;
            return _cachedDevices;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        DeviceTagData MakeDeviceMenuItem(DeviceEnumerator.Device d)
        {
            var item = new DeviceTagData()
            {
                DeviceEnumerator = this,
                DeviceTag = d,
                DeviceName = MakeName(d),
            };
            
            return item;
        }

        protected virtual string MakeName(DeviceEnumerator.Device d)
        {
            return d.Name;
        }
    }
}
