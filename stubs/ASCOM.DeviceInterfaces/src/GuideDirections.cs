// Stands in for ASCOM.DeviceInterface.GuideDirections (ASCOM.DeviceInterfaces.dll): the directions of a guide pulse.
namespace ASCOM.DeviceInterface
{
    public enum GuideDirections
    {
        guideNorth = 0,
        guideSouth = 1,
        guideEast = 2,
        guideWest = 3,
    }
}
