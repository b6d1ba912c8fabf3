// Stands in for the Basler sample PylonC.NETSupportLibrary's DeviceEnumerator: lists the pylon
// devices (here the one simulated camera of the PylonC.NET stand-in) by index and name.
using System.Collections.Generic;
using PylonC.NET;

namespace PylonC.NETSupportLibrary
{
    public static class DeviceEnumerator
    {
        public class Device
        {
            public string Name;
            public uint Index;
            public string Tooltip;
        }

        public static List<Device> EnumerateDevices()
        {
            var list = new List<Device>();
            var count = Pylon.EnumerateDevices();
            for (uint i = 0; i < count; i++)
            {
                var name = Pylon.GetDeviceFriendlyName(i);
                list.Add(new Device { Index = i, Name = name, Tooltip = name });
            }
            return list;
        }
    }
}
