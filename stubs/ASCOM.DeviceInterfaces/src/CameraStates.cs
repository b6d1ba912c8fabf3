// Stands in for ASCOM.DeviceInterface.CameraStates (ASCOM.DeviceInterfaces.dll): what a camera is doing.
namespace ASCOM.DeviceInterface
{
    public enum CameraStates
    {
        cameraIdle = 0,
        cameraWaiting = 1,
        cameraExposing = 2,
        cameraReading = 3,
        cameraDownload = 4,
        cameraError = 5,
    }
}
