/*
 * Scores focus by summing squared local contrast over the interior pixels, then normalising by
 * mean brightness squared and by frame area. Higher scores mean sharper images. The base class
 * supplies the luminance grid and receives the FocusResult.
 */
using System;
using RenreVia.Models;
using RenreVia.ImageProcessing;
using RenreVia.Base;

namespace RenreVia.FrameTransforms.Focus
{
    class ContrastFocusScoreTransform : FocusScoreTransformBase
    {
        public ContrastFocusScoreTransform(RenreVia.Models.Application application) : base(application)
        {
            ApplyNoiseReduction = true;
        }

        public override bool RequiresROI => true;
        public override string TransformName => "Contrast (Edge) Detection";

        /// <summary>
        /// lum is indexed [column, row]. The loops skip the one-pixel border so every neighbour
        /// lookup stays inside the grid.
        /// </summary>
        protected override FocusResult CalculateFocusParam(int width, int height,  double[,] lum, double maxVal)
        {

            // S starts at 1 rather than 0, so the sharpness sum is never exactly zero.
            double S = 1;
            double B = 0;
            int nb = 0;
            for (int row = 1; row < height - 1; row++)
            {
                for (int col = 1; col < width - 1; col++)
                {
                    double brightness = lum[col, row];
                    // Pixels at or below zero are left out of both sums and out of the count nb.
                    if (brightness <= 0)
                        continue;
                    double rightBrt = lum[col + 1, row];
                    double leftBrt = lum[col - 1, row];
                    double aboveBrt = lum[col, row + 1];
                    double belowBrt = lum[col, row - 1];
                    // This is the sum of absolute differences to the four direct neighbours. For a
                    // pixel of 10 with neighbours 12, 8, 10 and 10 it is 4, which adds 16 to S.
                    double fvalue = Math.Abs(rightBrt - brightness) + Math.Abs(leftBrt - brightness) + Math.Abs(aboveBrt - brightness) + Math.Abs(belowBrt - brightness);
                    S += fvalue * fvalue;  // equivalent of sharpness
                    B += brightness;
                    nb++;
                }
            }
            // If no pixel was counted, 0/0 makes B NaN, which carries into result and is caught
            // below.
            B = B / nb + 1 + 1;
            S = S / B / B;
            // This divides by the full width*height, not by nb.
            var result = 1000 * (S / (width * height));
            if (result == 0 || double.IsNaN(result) || double.IsInfinity(result))
            {
                result = 0.0000001; // Avoid display bugs
            }

            return new FocusResult {Score = result};
        }

        public override string GetHelpText()
        {
            return "Helps find focus by measuring the amount of contrast in the image.\r\n"
                + "Better focus usually gives higher contrast, so aim for a high value.\r\n"
                + "High values give tall bars that are green coloured.\r\n\r\n"
                + "This is usually best for focusing on planets or surfaces. If your target\r\n"
                + "is surrounded by a black area, turn up the black level to exclude this area\r\n"
                + "from the calculation. Excluded areas will be shown striped.\r\n\r\n"
                + "You can use the area selection tool to calculate only for a subarea of the frame.";

        }
    }
}
