/*
 * Supplies capture region sizes for an ASCOM camera, measured against the full unbinned sensor
 * size the driver reports. GetSize turns the chosen size into binned pixels. It divides by
 * separate X and Y factors when asymmetric binning is allowed, and by one common factor otherwise.
 * A size passed to SetActualSize overrides this until binning or the selected value changes, and
 * either change clears it.
 */
using System.Drawing;
using ASCOM.DeviceInterface;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.ASCOM
{
    public sealed class ResolutionPropertyControl : CustomResolutionControlBase
    {
        private readonly IBinInformation _binInfo;
        private readonly ICameraV2 _camera;

        public ResolutionPropertyControl(IPreviewControl previewControl, IBinInformation binInfo, ICameraV2 camera) : base(previewControl)
        {
            _binInfo = binInfo;
            _camera = camera;
            _maxWidth = _camera.CameraXSize;
            _maxHeight = _camera.CameraYSize;

            AddStandardResolutions(_maxWidth, _maxHeight);
            // Clearing the override makes the next GetSize call recompute the size for the new bin
            // factors.
            binInfo.BinningChanged += (s, a) => _actualSize = null;
            FinishInitialization();
        }

        private Size? _actualSize;
        public void SetActualSize(int width, int height)
        {
            _actualSize = new Size(width, height);
        }

        protected override void BeforeValueChange(object newValue)
        {
            _actualSize = null;
            base.BeforeValueChange(newValue);
        }

        public override Size GetSize()
        {
            if (_actualSize != null)
                return _actualSize.Value;

            var vf = CreateSizeVerifier();
            // Verify gets the requested size, a 2 by 2 lower bound and the sensor size, and its
            // second item is used as the size.
            var verified = vf.Verify(new Size(_width, _height), new Size(2, 2), new Size(_maxWidth, _maxHeight));
            var sz = verified.Item2;

            if (_binInfo.CanAsymmetricBin)
                return new Size(sz.Width / _binInfo.BinX, sz.Height / _binInfo.BinY);

            // For example, 1920x1080 at bin 2 gives 960x540.
            return new Size(sz.Width / _binInfo.Bin, sz.Height / _binInfo.Bin);
        }

        public override Size GetSensorSize()
        {
            return new Size(_maxWidth, _maxHeight);
        }

        public override Size GetMaxBinnedSize()
        {
            var maxSize = new Size(_maxWidth, _maxHeight);
            if (_binInfo.CanAsymmetricBin)
                return new Size(maxSize.Width / _binInfo.BinX, maxSize.Height / _binInfo.BinY);

            return new Size(maxSize.Width / _binInfo.Bin, maxSize.Height / _binInfo.Bin);
        }
    }
}
