// Part of the stand-in for ASCOM.DriverAccess.dll: the check, shared by the simulated devices, that
// a ProgID is one the stand-in Profile registers, and that a device is connected.
using ASCOM.Utilities;

namespace ASCOM.DriverAccess
{
    internal static class DriverCheck
    {
        internal static void Registered(string deviceType, string progId)
        {
            using (var profile = new Profile {DeviceType = deviceType})
            {
                if (!profile.IsRegistered(progId))
                    throw new DriverException($"No {deviceType} driver '{progId}' is registered (this ASCOM stand-in simulates only the devices in its Profile)");
            }
        }

        internal static void Connected(bool connected, string what)
        {
            if (!connected)
                throw new NotConnectedException($"{what}: the device is not connected");
        }
    }
}
