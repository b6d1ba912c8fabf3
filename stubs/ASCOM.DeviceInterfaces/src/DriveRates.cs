// Stands in for ASCOM.DeviceInterface.DriveRates (ASCOM.DeviceInterfaces.dll): the tracking rates a mount can drive at.
namespace ASCOM.DeviceInterface
{
    public enum DriveRates
    {
        driveSidereal = 0,
        driveLunar = 1,
        driveSolar = 2,
        driveKing = 3,
    }
}
