/*
 * Discovers connected Ximea cameras for the host, which finds this class through the
 * assembly-level attribute that names it. GetDevices opens each index in turn with one shared
 * xiCam, reads its name, and records the index as the DeviceTag that CameraProxy later opens.
 * CreateCaptureProvider returns the provider that turns those tags into proxies.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using xiApi.NET;

[assembly: DeviceEnumeratorClass("RenreVia.Cameras.Ximea.XimeaDeviceEnumerator")]

namespace RenreVia.Cameras.Ximea
{
 internal class XimeaDeviceEnumerator : SimpleDeviceEnumerator
 {
 
    public override IEnumerable<DeviceTagData> GetDevices()
    {
      Logger.LogStart();
      var devices = new List<DeviceTagData>();
      try
      {
        var dev = new xiCam();
        var devCount = dev.GetNumberDevices();
        Logger.Info(string.Format("XiCam.GetNumberDevices return {0}", devCount));
        for (int i = 0; i < devCount; i++)
        {

          // Each device is opened, read and closed before the next, so only one is held open at a
          // time.
          dev.OpenDevice(i);

          var devName = dev.GetParamString("device_name:info");
          devices.Add(new DeviceTagData
          {
            DeviceEnumerator = this,
            DeviceName = devName,
            DeviceTag = i
          });

          dev.CloseDevice();

        }
        Logger.LogEnd();
      }
      catch (Exception ex)
      {
        // Any failure stops enumeration and returns the devices found before it, possibly none.
        Logger.Error(ex, "Enumerating Ximea devices");
      }
      return devices;
    }

    public override ICaptureProvider CreateCaptureProvider()
    {
      return new XimeaCaptureProvider();
    }

    public override string ProviderDescription
    {
      get
      {
        return "Ximea Cameras";
      }
    }
  }
}
