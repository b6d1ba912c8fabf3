using RenreVia.Base.Features;
using RenreVia.Translation;
using RenreVia.Base.Interfaces;
using System;
using System.Drawing;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A ValueProperty control displayng resolution.
    ///
    /// Features are described by their compatibility with Basler names as those are the most standard and complete.
    /// <list type="table">
    /// <item>
    /// <term>FeatWidth</term>
    /// <description>The width feature (Basler "Width").</description>
    /// </item>
    ///
    /// <item>
    /// <term>FeatHeight</term>
    /// <description>The height feature (Basler "Height").</description>
    /// </item>
    ///
    ///
    /// <item>
    /// <term>Pan</term>
    /// <description>The "horizontal offset" feature (Basler "OffsetX"). May be null. Reset to zero before the resolution changes.</description>
    /// </item>
    ///
    /// <item>
    /// <term>Tilt</term>
    /// <description>The "vertical offset" feature (Basler "OffsetY"). May be null. Reset to zero before the resolution changes.</description>
    /// </item>
    /// </list>
    /// </summary>
    public class ResolutionPropertyControl : CustomResolutionControlBase
    {
        protected IIntFeature _featHeight;
        protected IIntFeature _featWidth;
        protected IIntFeature _pan;
        protected IIntFeature _tilt;
        private readonly Size _maxSize;


        public ResolutionPropertyControl(IIntFeature featWidth, IIntFeature featHeight,
            IIntFeature pan, IIntFeature tilt, Interfaces.IPreviewControl previewControl) : base(previewControl)
        {
            _featWidth = featWidth;
            _featHeight = featHeight;
            _pan = pan;
            _tilt = tilt;
            // The sensor size is taken once here and not re-read later.
            _maxSize = new Size((int) _featWidth.Maximum, (int) _featHeight.Maximum);
            
            InitializeStandardResolutions(_maxSize);
            FinishInitialization();
        }

        protected override void BeforeValueChange(object newValue)
        {
            base.BeforeValueChange(newValue);
            if(_pan != null)
            {
                _pan.Value = 0;
            }

            if(_tilt != null)
            {
                _tilt.Value = 0;
            }
        }

        protected override void AfterValueChange()
        {
            // Same "WIDTHxHEIGHT" format as in NewResolutionPropertyControl; malformed text
            // throws.
            string[] vals = Value.Split('x');
            if(vals.Length != 2)
            {
                throw new InvalidOperationException("Invalid resolution string");
            }
            var szNew = new Size(int.Parse(vals[0]), int.Parse(vals[1]));
            _featHeight.Value = szNew.Height;
            _featWidth.Value = szNew.Width;

            base.AfterValueChange();
        }

        protected override ISizeVerification CreateSizeVerifier()
        {
            return new FeatureSizeVerifier(_featWidth, _featHeight);
        }

        public override Size GetSize()
        {
            return new Size((int) _featWidth.Value, (int) _featHeight.Value);
        }
        public override Size GetSensorSize()
        {
            return _maxSize;
        }

        public override Size GetMaxBinnedSize()
        {
            return GetSensorSize();
        }
    }

    public class FeatureSizeVerifier : ISizeVerification
    {
        private readonly IIntFeature _featWidth;
        private readonly IIntFeature _featHeight;

        public FeatureSizeVerifier(IIntFeature featWidth,
            IIntFeature featHeight)
        {
            _featWidth = featWidth;
            _featHeight = featHeight;
        }
        /// <summary>
        /// Clamps to the caller's limits, then to the feature limits, then rounds down onto the
        /// step grid anchored at the feature minimum.
        /// </summary>
        public Tuple<string, Size> Verify(Size szDesired, Size min, Size max)
        {
            long w = szDesired.Width;
            long h = szDesired.Height;
            w = w.EnforceRange(min.Width, max.Width);
            h = h.EnforceRange(min.Height, max.Height);
            w = w.EnforceRange(_featWidth.Minimum, _featWidth.Maximum);
            h = h.EnforceRange(_featHeight.Minimum, _featHeight.Maximum);
            if(_featWidth.Step > 1)
            {
                // E.g. minimum 16, step 8, w 1925: (1925-16)%8 = 5, so w becomes 1920. Rounding
                // down keeps the result within the maximum.
                w -= (w - _featWidth.Minimum) % _featWidth.Step;
            }
            
            if (_featHeight.Step > 1)
            {
                h -= (h - _featHeight.Minimum) % _featHeight.Step;
            }

            var result = new Size((int)w, (int)h);

            return new Tuple<string, Size>(result == szDesired ? "" : "Nearest valid size", result);
        }
    }
}
