/*
 * Scores focus by measuring the full width at half maximum of a single star. The base class
 * extracts black-level-adjusted luminance for the selected region, and this subclass passes that
 * grid to FWHMCalculator along with the pixel format's full-scale value. A selection rectangle is
 * required, and because a smaller width means sharper focus, lower scores rank as best.
 */
using RenreVia.ImageProcessing;
using RenreVia.Models;

namespace RenreVia.FrameTransforms.Focus
{
    internal class FWHMFocusScoreTransform : FocusScoreTransformBase
    {
        public FWHMFocusScoreTransform(Application application) : base(application)
        {

        }
        public override bool RequiresROI
        {
            get { return true; }
        }

        public override string TransformName
        {
            get { return "FWHM Measurement"; }
        }

        protected override FocusResult CalculateFocusParam(int width, int height,
          double[,] lum, double maxVal)
        {
            var fc = new FWHMCalculator(lum);
            return fc.CalculateFWHM(maxVal);
        }

        public override string GetHelpText()
        {
            return @"Helps find focus by measuring the FWHM (full width, half maximum)
size of a star. Better focus will give smaller FWHM, so aim for
a low value. Low values give short bars that are green coloured.

You must use the area selection tool to calculate only for a subarea
of the frame. You need to put your selection area around just one
star to get correct results.

This is used for focusing on stars or other point sources. Turn
up the black level to exclude dark areas around the star from the
calculation. Excluded areas will be shown striped.";
        }

        protected override IBestScoreDefinition CreateScoreDefinition()
        {
            // Overrides the base default, which ranks the highest score as best, because a tighter
            // star image gives a smaller FWHM.
            return new MinimumScoreBest();
        }
    }
}
