// Stands in for ASCOM.Utilities.Profile (ASCOM.Utilities.dll): the register of installed drivers.
// Here the register holds the simulated devices of the stand-in ASCOM.DriverAccess, one of each
// kind, and whatever a caller registers for the rest of the process; there is no registry and
// nothing is stored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        private static readonly Dictionary<string, KeyValuePair[]> Registered =
            new Dictionary<string, KeyValuePair[]>(StringComparer.OrdinalIgnoreCase)
            {
                {"Camera", new[] {new KeyValuePair("ASCOM.Simulator.Camera", "Camera V2 simulator")}},
                {"FilterWheel", new[] {new KeyValuePair("ASCOM.Simulator.FilterWheel", "Filter Wheel Simulator")}},
                {"Telescope", new[] {new KeyValuePair("ASCOM.Simulator.Telescope", "Telescope Simulator")}},
            };

        public string DeviceType { get; set; } = "Telescope";

        /// <summary>
        /// The drivers registered for a kind of device: Key is the ProgID, Value the display name.
        /// </summary>
        public List<KeyValuePair> RegisteredDevices(string deviceType)
        {
            lock (Registered)
                return Registered.TryGetValue(deviceType ?? "", out var devices)
                    ? devices.Select(x => new KeyValuePair(x.Key, x.Value)).ToList()
                    : new List<KeyValuePair>();
        }

        /// <summary>Registers a driver of kind DeviceType, as its installer does.</summary>
        public void Register(string driverId, string descriptiveName)
        {
            lock (Registered)
                Registered[DeviceType] = RegisteredDevices(DeviceType).Where(x => x.Key != driverId)
                    .Append(new KeyValuePair(driverId, descriptiveName)).ToArray();
        }

        public void Unregister(string driverId)
        {
            lock (Registered)
                Registered[DeviceType] = RegisteredDevices(DeviceType).Where(x => x.Key != driverId).ToArray();
        }

        /// <summary>
        /// The subkeys of a key under DeviceType; the root ("") holds one per registered driver.
        /// The simulated drivers keep no subkeys of their own.
        /// </summary>
        public List<KeyValuePair> SubKeys(string subKey)
        {
            return string.IsNullOrEmpty(subKey) ? RegisteredDevices(DeviceType) : new List<KeyValuePair>();
        }

        public bool IsRegistered(string driverId)
        {
            return RegisteredDevices(DeviceType).Any(x => string.Equals(x.Key, driverId, StringComparison.OrdinalIgnoreCase));
        }

        public void Dispose()
        {
        }
    }
}
