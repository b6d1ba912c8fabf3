/*
 * Resolution picker for an ASI camera that keeps the chosen width and height in unbinned sensor
 * pixels and reports sizes divided by the current bin factor. Requested sizes are checked by an
 * ASISizeVerifier built from the USB generation and the bin, against the camera's full resolution.
 */
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    public sealed class ResolutionPropertyControl : CustomResolutionControlBase
    {
        private readonly IBinInformation _binInfo;
        private readonly Camera _camera;
        private readonly bool _isUsb3;

        public ResolutionPropertyControl(IPreviewControl previewControl, IBinInformation binInfo, Camera camera) :
            base(previewControl)
        {
            _isUsb3 = camera.IsUSB3Camera;
            _binInfo = binInfo;
            _camera = camera;
            var cameraResolution = _camera.Resolution;
            _maxWidth = cameraResolution.Width;
            _maxHeight = cameraResolution.Height;
            AddStandardResolutions(cameraResolution.Width, cameraResolution.Height);
            FinishInitialization();
        }

        public override Size GetSize()
        {
            // Item2 of the verification result is taken as the accepted size, still in unbinned
            // pixels.
            var res = CreateSizeVerifier().Verify(new Size(_width, _height), new Size(2, 2), _camera.Resolution).Item2;
            // Integer division drops remainders: at bin 3, a width of 1000 becomes 333.
            return new Size(res.Width / _binInfo.Bin, res.Height / _binInfo.Bin);
        }

        protected override ISizeVerification CreateSizeVerifier()
        {
            // Built fresh on each call, so it always uses the current bin value.
            return new ASISizeVerifier(!_isUsb3, _binInfo.Bin);
        }

        public override Size GetSensorSize()
        {
            var size = _camera.Resolution;
            return new Size(size.Width / _binInfo.Bin, size.Height / _binInfo.Bin);
        }

        public override Size GetMaxBinnedSize()
        {
            var size = _camera.Resolution;
            return new Size(size.Width / _binInfo.Bin, size.Height / _binInfo.Bin);
        }
    }
}
