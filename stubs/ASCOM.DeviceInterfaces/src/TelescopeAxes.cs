// Stands in for ASCOM.DeviceInterface.TelescopeAxes (ASCOM.DeviceInterfaces.dll): a mount's axes.
namespace ASCOM.DeviceInterface
{
    public enum TelescopeAxes
    {
        axisPrimary = 0,
        axisSecondary = 1,
        axisTertiary = 2,
    }
}
