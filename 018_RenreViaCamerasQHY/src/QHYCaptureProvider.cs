/*
 * Opens QHY cameras by running a camera search before the base open, then building a
 * QHYCameraProxy per device tag with the preview target window.
 */
using RenreVia.Base;

namespace RenreVia.Cameras.QHY
{
    public class QHYCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "QHY Cameras";

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new QHYCameraProxy(dtd, this._previewTargetWindow);
        }

        public override void OpenDevice(DeviceTagData dtd)
        {
            //Dummy call to ensure cameras are loaded correctly
            new QHYCameraFinder().FindCameras();
            // The search result is discarded, so only its side effects before the base open
            // matter.
            base.OpenDevice(dtd);
        }
    }
}
