/*
 * Lists the ASCOM telescope drivers registered in the profile and opens one by its display name.
 * GetAvailableDevices must run first, since it fills the map that OpenDevice reads.
 */
using ASCOM.DriverAccess;
using RenreVia.Base.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.MountProxy.ASCOM
{
    public class MountFactory : IFactory<IMountProxy>
    {
        /// <summary>
        /// Maps each profile subkey value to its key. It lives across calls, so names found earlier
        /// stay listed.
        /// </summary>
        private readonly Dictionary<string, string> _mounts = new Dictionary<string, string>();

        public string[] GetAvailableDevices()
        {
            using (var profile = new global::ASCOM.Utilities.Profile())
            {
                profile.DeviceType = "Telescope";
                foreach (global::ASCOM.Utilities.KeyValuePair m in profile.SubKeys(""))
                {
                    // A value seen before, in this call or an earlier one, is logged and skipped,
                    // and its first key is kept.
                    if (_mounts.ContainsKey(m.Value))
                    {
                        Base.Utilities.Logger.Info($"Ignoring duplicated mount {m.Key}:{m.Value}");
                    }
                    else
                    {
                        _mounts.Add(m.Value, m.Key);
                    }
                }
            }
            return _mounts.Keys.ToArray();
        }

        public IMountProxy OpenDevice(string deviceName, IUIDisableSource disableSource)
        {
            // A name that was never listed makes the dictionary indexer throw
            // KeyNotFoundException.
            return new MountWrapper(deviceName, _mounts[deviceName]);
        }
    }
}
