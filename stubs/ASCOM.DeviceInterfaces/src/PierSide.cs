// Stands in for ASCOM.DeviceInterface.PierSide (ASCOM.DeviceInterfaces.dll): the side of the pier a German mount is on.
namespace ASCOM.DeviceInterface
{
    public enum PierSide
    {
        pierUnknown = -1,
        pierEast = 0,
        pierWest = 1,
    }
}
