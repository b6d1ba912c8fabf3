/*
 * Builds a simulated camera for device tag -1, and for any other tag a real xiApi-backed proxy
 * opened at that index.
 */
using RenreVia.Base;

namespace RenreVia.Cameras.Ximea
{
  public class XimeaCaptureProvider : SimpleCaptureProvider
  {
    public override string ProviderDescription
    {
      get
      {
        return "Ximea Cameras";
      }
    }

    protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
    {
      // a mock camera for development
      if ((int)dtd.DeviceTag == -1) return new MockCameraProxy(dtd);
      return new CameraProxy(dtd);
    }

  }
}
