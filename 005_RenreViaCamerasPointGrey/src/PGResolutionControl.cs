/*
 * Resolution control and size verifier for cameras driven through a mode helper. The sensor size
 * comes from the helper's maximum size, and any ROI size is rounded down to the helper's size
 * step.
 */
using System;
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.PointGrey
{
    internal class MELREMEXResolutionControl : CustomResolutionControlBase
    {
        private readonly Size _roiSizeStepSize;
        private readonly Size _sensorSize;


        public MELREMEXResolutionControl(ICameraModeHelper modeHelper, IPreviewControl previewControl) :
            base(previewControl)
        {
            // Must be set first, because GetSensorSize on the next line returns this field.
            _sensorSize = modeHelper.GetMaxSize();

            var szMax = GetSensorSize();
            _roiSizeStepSize = modeHelper.GetSizeStepSize();
            this._maxWidth = szMax.Width;
            this._maxHeight = szMax.Height;

            // Standard resolutions up to the sensor size are added before FinishInitialization is
            // called.
            AddStandardResolutions(szMax.Width, szMax.Height);

            FinishInitialization();
        }

        public override Size GetSize()
        {
            var mssv = new MultipleSizeVerifier(_roiSizeStepSize);
            
            // Rounds the stored width and height down to step multiples; Verify ignores the min
            // and max passed here.
            return mssv.Verify(new Size(this._width, this._height), _roiSizeStepSize, GetSensorSize()).Item2;
        }
        public override Size GetSensorSize()
        {
            return _sensorSize;
        }

        public override Size GetMaxBinnedSize()
        {
            return GetSensorSize();
        }

        protected override ISizeVerification CreateSizeVerifier()
        {
            return new MultipleSizeVerifier(_roiSizeStepSize);
        }


    }

    internal class MultipleSizeVerifier: ISizeVerification
    {
        private readonly Size _roiSizeStepSize;

        public MultipleSizeVerifier(Size roiSizeStepSize)
        {
            _roiSizeStepSize = roiSizeStepSize;
            // Steps below 1 become 1, so Verify never divides by zero.
            _roiSizeStepSize.Width = Math.Max(1, _roiSizeStepSize.Width);
            _roiSizeStepSize.Height = Math.Max(1, _roiSizeStepSize.Height);
        }

        public Tuple<string, Size> Verify(Size szDesired, Size min, Size max)
        {
            // The desired size must be a multiple of the ROI Size Step
            int width = szDesired.Width;
            int height = szDesired.Height;

            // Integer division rounds down. E.g. step 16x2 and 1000x751 give 992x750, and a size
            // smaller than the step becomes 0.
            Size requiredSize = new Size((width / _roiSizeStepSize.Width) * _roiSizeStepSize.Width, (height / _roiSizeStepSize.Height) * _roiSizeStepSize.Height);

            return Tuple.Create($"Width must be a multple if {_roiSizeStepSize.Width}, height a multiple of {_roiSizeStepSize.Height}", requiredSize);
        }
    }
}
