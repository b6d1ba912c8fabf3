/*
 * Wraps the base DirectShow device list, keeping only cameras the capture provider marks as
 * LX-enabled (either permanently or by the normal setting). The kept devices are relabelled with
 * an LX-mode name format.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Cameras.NewDirectShow;
using RenreVia.Properties;

namespace RenreVia.LXMod.LX
{
  public class SPCLXDeviceEnumerator : DeviceEnumerator<SPCLXCapture>
  {
    public SPCLXDeviceEnumerator()
      : base(Resources.SPCLXCapture_ProviderDescription_LX_Modified_DirectShow_Cameras)
    {
    }

    public override IEnumerable<DeviceTagData> GetDevices()
    {
      Settings.Default.Reload();// So that we detect changes made in dif processes
      var devList = base.GetDevices();
      var lxCapable = new List<DeviceTagData>();
      foreach (var dtd in devList)
      {
        if (IsLXCapableCamera(dtd.DeviceName))
        {
          // Renames the device in place on the DeviceTagData object that the base enumerator
          // returned.
          dtd.DeviceName = string.Format(Resources.SPCLXCapture_DeviceName__0___LX_Mode_, dtd.DeviceName);

          lxCapable.Add(dtd);
        }
      }
      return lxCapable;
    }

    private static bool IsLXCapableCamera(string name)
    {
      // Either of the two flags is enough to include the device.
      if (CaptureProvider.IsPermanentLXEnabled(name))
      {
        return true;
      }
      return CaptureProvider.IsLXEnabled(name);
    }
  }
}
