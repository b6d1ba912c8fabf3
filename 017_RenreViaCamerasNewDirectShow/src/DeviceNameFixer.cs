/*
 * Makes repeated device names distinct by counting each name in this instance's dictionary; a null
 * name takes a resource default first.
 */
using System.Collections.Generic;

namespace RenreVia.Cameras.NewDirectShow
{
    class DeviceNameFixer
    {
        private readonly Dictionary<string, int> _mapDeviceNames = new Dictionary<string, int>();

        public string FixDeviceName(string p)
        {
            if (p == null)
                p = Resources.DeviceNameFixer_FixDeviceName_Unnamed_device;
            if (_mapDeviceNames.ContainsKey(p))
            {
                // Example: "Cam" seen a second time gives "Cam (#2)", a third "Cam (#3)".
                _mapDeviceNames[p]++;
                return p + " (#" + _mapDeviceNames[p] + ")";
            }
            _mapDeviceNames.Add(p, 1);
            return p;
        }
    }
}
