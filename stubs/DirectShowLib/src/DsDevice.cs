// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a system device; the enumeration reports no devices.

using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public DsDevice(IMoniker moniker, string name, string devicePath)
        {
            Mon = moniker;
            Name = name;
            DevicePath = devicePath;
        }

        public IMoniker Mon { get; }

        public string Name { get; }

        public string DevicePath { get; }

        /// <summary>There is no DirectShow device enumerator on this platform: no device of any category.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return new DsDevice[0];
        }
    }
}
