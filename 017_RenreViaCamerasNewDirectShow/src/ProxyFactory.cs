/*
 * Chooses a device-specific proxy by case-sensitive substring match on the camera name: either of
 * two name fragments yields an SPC900Proxy, and any other name gets null.
 */
namespace RenreVia.Cameras.NewDirectShow
{
    using DirectShowLib;

    public static class ProxyFactory
    {
        public static object GetProxy(string cameraName, IBaseFilter baseFilter, IAMCameraControl cameraControl, IAMVideoProcAmp procAmp)
        {
            // Cater for Philips ToUCam cameras
            if (cameraName.Contains("SPC 900") || cameraName.Contains("ToUcam"))
                return new SPC900Proxy(baseFilter, cameraControl, procAmp);
            
            return null;
        }
    }
}
