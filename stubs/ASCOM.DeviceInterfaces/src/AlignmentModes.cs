// Stands in for ASCOM.DeviceInterface.AlignmentModes (ASCOM.DeviceInterfaces.dll): how a mount is aligned.
namespace ASCOM.DeviceInterface
{
    public enum AlignmentModes
    {
        algAltAz = 0,
        algPolar = 1,
        algGermanPolar = 2,
    }
}
