using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Resolution modes that support 'real' binning
    /// by having the camera scale the size and pan/tilt of the FOV
    /// </summary>
    public class BinCapableResolutionPropertyControl : CustomResolutionControlBase
    {
        protected IIntFeature _featHeight, _featWidth;
        protected IIntFeature _pan;
        protected IIntFeature _tilt;
        private readonly Size _maxSize;
        private readonly IBinInformation _binInfo;

        public BinCapableResolutionPropertyControl(
            IIntFeature featWidth, IIntFeature featHeight,
            IIntFeature pan, IIntFeature tilt, IPreviewControl previewControl,
            IBinInformation binInfo)
            : base(previewControl)
        {
            // Kept rather than copied into fields, so a change of bin shows up in the next size
            // query without rebuilding anything.
            _binInfo = binInfo;
            // Create the control
            _featWidth = featWidth;
            _featHeight = featHeight;
            _pan = pan;
            _tilt = tilt;
            // The feature maxima are read once. All size queries divide this fixed size by the
            // current bin.
            _maxSize = new Size((int)_featWidth.Maximum, (int)_featHeight.Maximum);
            
            // We do this a bit different from other controls, invoking virtual methods from the
            // base constructor usually causes bad results

            //create the list of resolutions
            InitializeStandardResolutions(_maxSize);

            // Create custom resolutions
            FinishInitialization();
        }

        protected override void BeforeValueChange(object newValue)
        {
            base.BeforeValueChange(newValue);
            // Need to clear pan and tilt before changing as they are relative, not absolute
            if (_pan != null)
                _pan.Value = 0;
            if (_tilt != null)
                _tilt.Value = 0;
        }

        protected override void AfterValueChange()
        {
            //set new resolution
            string[] d = Value.Split('x');
            if (d.Length != 2)
                throw new InvalidOperationException("Invalid resolution string");
            // Value already holds the new size here, because SetWidthAndHeight runs between
            // BeforeValueChange and AfterValueChange.
            int w = int.Parse(d[0]);
            int h = int.Parse(d[1]);
            _featHeight.Value = h;
            _featWidth.Value = w;
            base.AfterValueChange();
        }

        protected override ISizeVerification CreateSizeVerifier()
        {
            return new FeatureSizeVerifier(_featWidth, _featHeight);
        }

        /// <summary>
        /// Clamps the requested size to between 2x2 and _maxSize, then divides by bin. For example,
        /// 4000x3000 at bin 2 gives 2000x1500; integer division drops remainders, so 4001 gives
        /// 2000.
        /// </summary>
        public override Size GetSize()
        {
            //verify we're not out of bounds
            var (_, actualSize) = CreateSizeVerifier().Verify(new Size(_width, _height),
                new Size(2, 2), _maxSize);
            return new Size(actualSize.Width / _binInfo.BinX,
                actualSize.Height / _binInfo.BinY);
        }

        /// <summary>
        /// GetSensorSize and GetMaxBinnedSize both return the whole maximum area divided by the
        /// current bin.
        /// </summary>
        public override Size GetSensorSize()
        {
            var size = _maxSize;
            return new Size(size.Width / _binInfo.BinX,
                size.Height / _binInfo.BinY);
        }

        public override Size GetMaxBinnedSize()
        {
            var size = _maxSize;
            return new Size(size.Width / _binInfo.BinX,
                size.Height / _binInfo.BinY);
        }
    }
}
