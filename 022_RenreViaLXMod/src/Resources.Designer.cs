using System.Globalization;
using System.Resources;

namespace RenreVia.LXMod
{
  /// <summary>
  /// The strings of Resources.resx that the serial LX control and the LX capture provider read.
  /// </summary>
  internal static class Resources
  {
    private static ResourceManager _resourceManager;

    internal static ResourceManager ResourceManager =>
      _resourceManager ?? (_resourceManager = new ResourceManager("RenreVia.LXMod.Resources", typeof(Resources).Assembly));

    internal static CultureInfo Culture { get; set; }

    internal static string SerialLXControl_Description_Serial_LX_Configuration____ =>
      ResourceManager.GetString("SerialLXControl_Description_Serial_LX_Configuration____", Culture);

    internal static string SerialLXControl_Open_Auto_USB =>
      ResourceManager.GetString("SerialLXControl_Open_Auto_USB", Culture);

    internal static string SPCLXCapture_DeviceName__0___LX_Mode_ =>
      ResourceManager.GetString("SPCLXCapture_DeviceName__0___LX_Mode_", Culture);

    internal static string SPCLXCapture_ProviderDescription_LX_Modified_DirectShow_Cameras =>
      ResourceManager.GetString("SPCLXCapture_ProviderDescription_LX_Modified_DirectShow_Cameras", Culture);

    internal static string SPCLXCapture_GetStatus______LX_configuration_is_incorrect_____ =>
      ResourceManager.GetString("SPCLXCapture_GetStatus______LX_configuration_is_incorrect_____", Culture);
  }
}
