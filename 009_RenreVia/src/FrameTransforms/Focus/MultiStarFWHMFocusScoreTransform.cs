/*
 * Scores focus as the mean FWHM of stars found by OpenCVStarDetector, where a lower value is
 * better. Scoring goes through the raw-buffer overload. It wraps the buffer as a frame, detects
 * stars and keeps them in _stars. MarkupFrame then draws those stored stars, so it shows the
 * result of the most recent calculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RenreVia.Base;
using RenreVia.ImageProcessing;
using RenreVia.Models;

namespace RenreVia.FrameTransforms.Focus
{
    class MultiStarFWHMFocusScoreTransform: FocusScoreTransformBase
    {
        /// <summary>
        /// This is null until the first calculation. Each call of the buffer overload replaces it,
        /// with an empty list when nothing is found.
        /// </summary>
        private List<StarInfo> _stars;
        public MultiStarFWHMFocusScoreTransform(Application application) : base(application)
        {
        }

        /// <summary>
        /// Uses MinimumScoreBest because smaller star sizes mean better focus.
        /// </summary>
        protected override IBestScoreDefinition CreateScoreDefinition()
        {
            return new MinimumScoreBest();
        }

        /// <summary>
        /// Region selection is turned off for this transform.
        /// </summary>
        public override bool SupportsROI => false;

        public override bool RequiresROI => false;

        public override string TransformName => "Multi-Star FWHM Measurement";
        /// <summary>
        /// The luminance-grid overload is not used by this transform and throws
        /// NotSupportedException if called.
        /// </summary>
        protected override FocusResult CalculateFocusParam(int width, int height, double[,] lum, double maxVal)
        {
            throw new NotSupportedException();
        }

        protected override FocusResult CalculateFocusParam(FrameInfo frameInfo, IntPtr pBuffer, 
            int width, int height, int bytesPerPixel, int pixelStride, 
            int xoffs, int yoffs, int bufferLen)
        {
            // The using blocks dispose the wrapped frame and its bitmap when the method returns.
            using (var frame = new DisposableFrame(frameInfo, pBuffer, (uint) bufferLen))
            using (var bmp = frame.GetFrameBitmap())
            {
                var detector = new OpenCVStarDetector(1, 16, 1000, ApplyNoiseReduction ? 1 : 0);
                // Stars whose FWHM is NaN are dropped so they cannot turn the average into NaN.
                _stars = detector.Detect(bmp).Where(x => !float.IsNaN(x.FWHM)).ToList();
                if (!_stars.Any())
                {
                    return new FocusResult {Message = "No stars detected."};
                }
                return new FocusResult { Score = _stars.Select(x => x.FWHM).Average() };
            }
        }

        protected override void MarkupFrame(ICapturedFrame bf, Rectangle roiRectangle)
        {
            if (_stars == null || !_stars.Any())
            {
                return;
            }

            // RGB frames get white markings; other colour spaces get yellow.
            var col = bf.Info.ColourSpaceId == RenreVia.Base.Interfaces.ColourSpaceId.RGB;

            
            var max = _stars.Max(x => x.FWHM);
            var min = _stars.Min(x => x.FWHM);
            using (var markup = bf.GetDrawableBitmap())
            {
                using (var gfx = markup.GetGraphics())
                {
                    // Shifts the drawing origin to the ROI's top-left corner before the stars are
                    // drawn.
                    gfx.TranslateTransform(roiRectangle.X, roiRectangle.Y);
                    foreach (var star in _stars)
                    {
                        StarDetectorBase.MarkupGraphics(gfx, new[]{star}, col ? Color.White : Color.Yellow);
                    }
                }
            }
        }

        private static Color ColorBlend(Color c1, Color c2, double frac)
        {
            return Color.FromArgb(Blend(c1.R,c2.R,frac), Blend(c1.G, c2.G, frac), Blend(c1.B, c2.B, frac));
        }

        private static byte Blend(int p1, int p2, double frac)
        {
            return (byte)((int)((p2 - p1) * frac) + p1);
        }

        public override string GetHelpText()
        {
            return "Helps find focus by measuring the FWHM (full width, half maximum)\r\n"
                + "size of stars in the image. Better focus will give smaller FWHM, so aim for\r\n"
                + "a low value. Low values give short bars that are green coloured.\r\n\r\n"
                + "This is used for focusing on stars or other point sources. \r\n";

        }
    }
}
