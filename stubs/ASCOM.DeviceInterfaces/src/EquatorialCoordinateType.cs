// Stands in for ASCOM.DeviceInterface.EquatorialCoordinateType (ASCOM.DeviceInterfaces.dll): the equinox a mount reports its coordinates in; equTopocentric is the older name of equLocalTopocentric (JNow).
namespace ASCOM.DeviceInterface
{
    public enum EquatorialCoordinateType
    {
        equOther = 0,
        equLocalTopocentric = 1,
        equTopocentric = 1,
        equJ2000 = 2,
        equJ2050 = 3,
        equB1950 = 4,
    }
}
