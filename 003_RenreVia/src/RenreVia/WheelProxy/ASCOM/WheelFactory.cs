/*
 * Enumerates the ASCOM filter wheels registered in the profile and opens one by the name it was
 * listed under. GetAvailableDevices fills a name-to-ProgID map that OpenDevice reads, so it must
 * run before OpenDevice.
 */
using System.Collections.Generic;
using System.Linq;

using ASCOM.Utilities;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.WheelProxy.ASCOM
{
    public class WheelFactory : IFactory<IWheelProxy>
    {
        /// <summary>
        /// Maps each wheel's profile value to its ProgID key. Entries from earlier calls are kept,
        /// so a later scan reports them as duplicates.
        /// </summary>
        private readonly Dictionary<string, string> _wheels
            = new Dictionary<string, string>();

        public string[] GetAvailableDevices()
        {
            using (var profile = new Profile {DeviceType = "FilterWheel"})
            {
                foreach (var device in profile.SubKeys(""))
                {
                    if (_wheels.ContainsKey(device.Value))
                    {
                        Logger.Info($"Ignoring duplicated wheel {device.Key}:{device.Value}");
                    }
                    else
                    {
                        _wheels.Add(device.Value, device.Key);                        
                    }
                }
            }

            return _wheels.Keys.ToArray();
        }

        public IWheelProxy OpenDevice(string deviceName, IUIDisableSource disableSource)
        {
            // A name not collected by GetAvailableDevices throws KeyNotFoundException here.
            return new WheelWrapper(deviceName,_wheels[deviceName]);
        }
    }
}
