// Stands in for ASCOM.DeviceInterface.SensorType (ASCOM.DeviceInterfaces.dll): a camera sensor's colour layout.
namespace ASCOM.DeviceInterface
{
    public enum SensorType
    {
        Monochrome = 0,
        Color = 1,
        RGGB = 2,
        CMYG = 3,
        CMYG2 = 4,
        LRGB = 5,
    }
}
