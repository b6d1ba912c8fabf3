/*
 * Scores focus by the mid-range frequency content of 20 one-dimensional luminance strips, ten
 * vertical and ten horizontal. The strip length is the largest power of two that fits in the
 * smaller side of the region, limited to 64 to 512. Each strip is transformed by
 * FourierUtil.Transform. The score is the average over all strips of each spectrum's
 * second-quarter mean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia;
using RenreVia.Base;
using RenreVia.ImageProcessing;
using RenreVia.Models;

namespace RenreVia.FrameTransforms.Focus
{
    class FourierFocusScoreTransform : FocusScoreTransformBase
    {
        public FourierFocusScoreTransform(Application application) : base(application)
        {
        }

        public override bool RequiresROI => true;

        public override string TransformName => "Fourier Detail Detection";
        protected override FocusResult CalculateFocusParam(int width, int height, double[,] lum, double maxVal)
        {
            // For a 300x200 region, log2(200) is about 7.64, which floors to 7, so power2 = 128.
            var maxDim = Math.Floor(Math.Log(Math.Min(width, height), 2));
            int power2 = (int)Math.Pow(2, maxDim);
            // Regions that are too small or too large return a message and no score.
            if (power2 < 64)
            {
                return new FocusResult { Message = "Selection box too small - should be at least 64 pixels wide and high." };
            }
            if (power2 > 512)
            {
                return new FocusResult { Message = "Selection box too large - should be less than 1024 pixels wide/high" };
            }

            var samples = new List<double[]>();
            // Sample a cross pattern of regions
            samples.AddRange(CalculateVerticalSamples(width, height, lum, power2));
            samples.AddRange(CalculateHorizontalSamples(width, height, lum, power2));
            
            // Generate fourier space result for each
            var spectra = FourierUtil.Transform(samples);

            // Take just the second quarter of frequencies in each, skipping the zero-frequency term
            var topQuarter = spectra.Select(spectrum => spectrum.Skip(spectrum.Length / 4).Take(spectrum.Length / 4).Average());

            // The score is the mean over all strips of each strip's average high-frequency
            // magnitude.
            var result = topQuarter.Average();

            return new FocusResult { Score = result};
        }

        /// <summary>
        /// tp picks one of ten evenly spaced columns, from 0 up to at most width-1. Even strips
        /// read rows from the top, and odd strips read the last power2 rows, so both ends of the
        /// region are covered. For width 300, height 200 and power2 128, the columns are 0, 33, …
        /// 297, and odd strips read rows 72 to 199.
        /// </summary>
        private static IEnumerable<double[]> CalculateVerticalSamples(int width, int height, double[,] lum, int power2)
        {
            var tryStride = (width - 1) / 9; // try 10 evenly spaced samples
            var leftOffs = height - power2;
            for (int j = 0; j < 10; j++)
            {
                var spectrum = new double[power2];
                var tp = j * tryStride;
                var laOffset = j % 2 == 0 ? 0 : leftOffs;
                for (int l = 0; l < power2; l++)
                {
                    spectrum[l] = lum[tp, l + laOffset];
                }
                yield return spectrum;
            }
        }
        /// <summary>
        /// Uses the same pattern transposed: ten evenly spaced rows, with odd strips taking the
        /// rightmost power2 columns.
        /// </summary>
        private static IEnumerable<double[]> CalculateHorizontalSamples(int width, int height, double[,] lum, int power2)
        {
            var trySize = (height - 1) / 9; // try 10 evenly spaced samples
            var topOffs = width - power2;
            for (int j = 0; j < 10; j++)
            {
                var spectrum = new double[power2];
                var tp = j * trySize;
                var taOffset = j % 2 == 0 ? 0 : topOffs;
                for (int l = 0; l < power2; l++)
                {
                    spectrum[l] = lum[l + taOffset, tp];
                }
                yield return spectrum;
            }
        }

        public override string GetHelpText()
        {
            return "Helps find focus by measuring the fourier spectrum of the selected part of the image.";
        }

    }
}
