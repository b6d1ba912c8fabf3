/*
 * Supplies DirectShow cameras to the capture framework: each device becomes a DS3CameraProxy, and
 * the menu shows the current device's property pages.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RenreVia.Base;

namespace RenreVia.Cameras.DS3
{
    public class DS3CaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "DirectShow Cameras";

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new DS3CameraProxy(dtd);
        }

        public override IList<ToolStripItem> MakeMenuOptions()
        {
            // Falls back to an empty list when there is no current device or it isn't a
            // DS3CameraProxy.
            return (ImageProvider?.CurrentDevice as DS3CameraProxy)?.GetMenuOptions(_previewTargetWindow) ?? new List<ToolStripItem>();
        }
    }
}
