using System;
using System.Drawing;
using System.Threading;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.StarlightXpress.SDK;
using RenreVia.Cameras.User;

namespace RenreVia.Cameras.StarlightXpress
{
    /// <summary>
    /// One open SX camera: its parameters read from the driver, the capture area and binning the
    /// controls set, exposures timed by the camera's timer and read back as 16-bit pixels.
    /// </summary>
    internal class SXCamera : IDisposable
    {
        private IntPtr _handle;
        private readonly sxInfoPack _info;
        private BinCapableResolutionPropertyControl _resolution;
        private IBinInformation _binInfo;
        private volatile bool _cancel;
        private bool _coolerOn;
        private double _targetTemp;

        public SXCamera(IntPtr handle)
        {
            _handle = handle;
            _info = sxInfo.readInfoPack(handle);
            InterpolationMode = InterpolationMode.CaptureOddThenEven;
            BinX = 1;
            BinY = 1;
            if (HasCooler)
            {
                _coolerOn = sxUtilities.isCoolerOn(handle);
                _targetTemp = 0;
            }
        }

        public bool IsColor => _info.colorMatrix != 0;

        public int BitDepth => _info.bitsPerPixel;

        public SizeF PixelSize => new SizeF(_info.pixelWidth, _info.pixelHeight);

        /// <summary>
        /// Unbinned sensor size in pixels.
        /// </summary>
        public Size CCDSize => new Size(_info.imageWidth, _info.imageHeight);

        public bool HasCooler => _info.hasCooler;

        /// <summary>
        /// Start of the capture area, in binned pixels.
        /// </summary>
        public short StartX { get; set; }

        public short StartY { get; set; }

        public int BinX { get; set; }

        public int BinY { get; set; }

        public InterpolationMode InterpolationMode { get; set; }

        public bool IsInterlaced() => _info.isInterlaced;

        public bool CoolerOn
        {
            get => _coolerOn;
            set
            {
                _coolerOn = value;
                ApplyCooler();
            }
        }

        public double TargetTemperature
        {
            get => _targetTemp;
            set
            {
                _targetTemp = value;
                ApplyCooler();
            }
        }

        public double CurrentTemperature => sxUtilities.coolerTemp(_handle);

        private void ApplyCooler()
        {
            var pack = sxUtilities.cooler(new sxCoolerPack
            {
                camHandle = _handle,
                coolerON = _coolerOn,
                setPoint = (float) _targetTemp
            });
            _coolerOn = pack.coolerState;
        }

        /// <summary>
        /// The area on the sensor, up to the unbinned sensor size; its size (GetSize) is in binned
        /// pixels and follows the binning. Pan and tilt keep the area on the sensor.
        /// </summary>
        public BinCapableResolutionPropertyControl CreateResolutionControl(IPreviewControl previewControl, IBinInformation binInfo)
        {
            _binInfo = binInfo;
            var width = new IntFeature(ControlNames.Dummy) { Minimum = 16, Maximum = CCDSize.Width, Value = CCDSize.Width };
            var height = new IntFeature(ControlNames.Dummy) { Minimum = 16, Maximum = CCDSize.Height, Value = CCDSize.Height };
            _resolution = new BinCapableResolutionPropertyControl(width, height, null, null, previewControl, binInfo);
            return _resolution;
        }

        /// <summary>
        /// Wipes the sensor, lets the camera's timer run for ms milliseconds (CancelExposure ends it
        /// early), then latches and reads the selected area. Returns one ushort per output pixel.
        /// </summary>
        public ushort[] TakeImage(int ms)
        {
            _cancel = false;
            int binX = _binInfo?.BinX ?? BinX;
            int binY = _binInfo?.BinY ?? BinY;
            Size size = _resolution?.GetSize() ?? new Size(CCDSize.Width / binX, CCDSize.Height / binY);
            int w = Math.Min(size.Width * binX, CCDSize.Width);
            int h = Math.Min(size.Height * binY, CCDSize.Height);
            int x = Math.Max(0, Math.Min(StartX * binX, CCDSize.Width - w));
            int y = Math.Max(0, Math.Min(StartY * binY, CCDSize.Height - h));

            var pack = new sxExposurePack
            {
                camHandle = _handle,
                imageWidth = (ushort) w,
                imageHeight = (ushort) h,
                xOffset = (ushort) x,
                yOffset = (ushort) y,
                xBin = (ushort) binX,
                yBin = (ushort) binY,
                exposureTime = (uint) Math.Max(0, ms),
                flags = FieldFlags()
            };

            sxImage.makeExposure(pack, false);
            while (sxUtilities.getTimer(_handle) > 0)
            {
                if (_cancel)
                {
                    return null;
                }
                Thread.Sleep(1);
            }

            var pixels = new ushort[(w / binX) * (h / binY)];
            sxImage.readImage(pack, pixels);
            if (IsInterlaced())
            {
                FillMissingField(pixels, w / binX, h / binY);
            }
            return pixels;
        }

        private ushort FieldFlags()
        {
            if (!IsInterlaced())
                return SxSDKAccess.CCD_FLAGS_FIELD_BOTH;
            switch (InterpolationMode)
            {
                case InterpolationMode.InterpolateFromOdd:
                case InterpolationMode.CaptureOddOnly:
                    return SxSDKAccess.CCD_FLAGS_FIELD_ODD;
                case InterpolationMode.InterpolateFromEven:
                case InterpolationMode.CaptureEvenOnly:
                    return SxSDKAccess.CCD_FLAGS_FIELD_EVEN;
                default:
                    return SxSDKAccess.CCD_FLAGS_FIELD_BOTH;
            }
        }

        /// <summary>
        /// When only one field was read, its rows are copied into the rows of the other field.
        /// </summary>
        private void FillMissingField(ushort[] pixels, int width, int height)
        {
            int first;
            if (InterpolationMode == InterpolationMode.InterpolateFromOdd || InterpolationMode == InterpolationMode.CaptureOddOnly)
                first = 1;
            else if (InterpolationMode == InterpolationMode.InterpolateFromEven || InterpolationMode == InterpolationMode.CaptureEvenOnly)
                first = 0;
            else
                return;
            for (int row = 1 - first; row < height; row += 2)
            {
                int src = row + (first == 1 ? 1 : -1);
                if (src < 0 || src >= height)
                    src = row + (first == 1 ? -1 : 1);
                if (src < 0 || src >= height)
                    continue;
                Array.Copy(pixels, src * width, pixels, row * width, width);
            }
        }

        public void CancelExposure()
        {
            _cancel = true;
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                SxSDKAccess.sxClose(_handle);
                _handle = IntPtr.Zero;
            }
        }
    }
}
