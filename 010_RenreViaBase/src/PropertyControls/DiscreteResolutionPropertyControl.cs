/*
 * Gives the camera resolution from an enumerated feature of "WxH"-style values, divided by the
 * current binning, and picks the largest listed value as the full sensor size.
 */
using System.Drawing;
using System.Linq;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class DiscreteResolutionPropertyControl : DiscreteValuePropertyControl, IResolution
    {
        private readonly IBinInformation _binControl;

        public DiscreteResolutionPropertyControl(IEnumFeature mainFeature, IBinInformation binControl, IPreviewControl previewControl) : base(mainFeature, previewControl, true)
        {
            _binControl = binControl;
            Id = CommonPropertyIDs.Resolution;
        }


        public Size GetSize()
        {
            var sz = FeatureBase.ParseResolution(MainFeature.Value).Value;
            if (_binControl == null)
                return sz;
            // Uses BinX and BinY when asymmetric binning is possible, otherwise the single Bin on
            // both axes; integer division truncates, so 4000x3001 at bin 2 gives 2000x1500.
            return _binControl.CanAsymmetricBin
                ? new Size(sz.Width / _binControl.BinX, sz.Height / _binControl.BinY)
                : new Size(sz.Width / _binControl.Bin, sz.Height / _binControl.Bin);
        }

        public Size GetSensorSize()
        {
            // The sensor size is the listed value with the most pixels; when two values tie, the
            // first listed one wins.
            var max = MainFeature.GetAvailableValues().Max(GetPixelCount);

            return FeatureBase.ParseResolution(MainFeature.GetAvailableValues()
                .First(x => GetPixelCount(x) == max)).Value;
        }

        public Size GetMaxBinnedSize()
        {
            var sz = GetSensorSize();
            // Divides by BinX and BinY whether or not asymmetric binning is possible; with no bin
            // control the full sensor size is returned.
            return _binControl != null
                ? new Size(sz.Width / _binControl.BinX, sz.Height / _binControl.BinY)
                : sz;
        }

        private static int GetPixelCount(string s)
        {
            var sz = FeatureBase.ParseResolution(s).Value;
            return sz.Width * sz.Height;
        }
    }
}
