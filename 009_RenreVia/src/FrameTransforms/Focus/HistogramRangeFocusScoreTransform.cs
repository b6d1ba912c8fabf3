/*
 * Scores focus by the brightness spread between the 5% and 95% points of a 1001-bucket histogram
 * of the region's luminance, converted back to luminance units. Min and max come from lum itself;
 * the maxVal argument is not read.
 */
using System;
using System.Linq;
using RenreVia.ImageProcessing;
using RenreVia.Models;

namespace RenreVia.FrameTransforms.Focus
{
    class HistogramRangeFocusScoreTransform : FocusScoreTransformBase
    {
        public HistogramRangeFocusScoreTransform(RenreVia.Models.Application application) : base(application)
        {
            ApplyNoiseReduction = true;
        }

        public override bool RequiresROI => true;
        public override string TransformName => "Contrast (Brightness Range) Detection";

        protected override FocusResult CalculateFocusParam(int width, int height, double[,] lum, double maxVal)
        {
            var h = new int[1001];
            var maxval = lum.Cast<double>().Max();
            var minval = lum.Cast<double>().Min();
            // When every value is equal, raising maxval avoids a division by zero and puts all
            // values in bucket 0.
            if (maxval <= minval) { maxval++; }
            foreach (var l in lum.Cast<double>())
            {
                // Maps minval to bucket 0 and maxval to bucket 1000, which is why there are 1001
                // buckets.
                var bucket = (int) ((l - minval) * 1000.0 / (maxval - minval));
                h[bucket]++;
            }
            int count = h.Sum();
            int sum = 0;
            // left counts the leading buckets before the running count reaches count/20. With
            // fewer than 20 values, count/20 is 0, so left is 0, right is 1000 and the score is
            // the whole range.
            var left = h.TakeWhile(x => { sum += x;
                return sum < count / 20; }).Count(); // 5% point
            sum = 0;
            var right =
                1000 -
                (Enumerable.Reverse(h).TakeWhile(x =>
                {
                    sum += x;
                    return sum < count / 20;
                }).Count())
                ; // 95% point
            // Example: left 100, right 900 and range 50 give 0.8 * 50 = 40.
            var result = (right - left) / 1000.0 * (maxval - minval);
            return new FocusResult { Score = result };
        }

        public override string GetHelpText()
        {
            return "Helps find focus by measuring the amount of contrast range in the image.\r\n"
                + "Better focus usually gives higher contrast, so aim for a high value.\r\n"
                + "High values give tall bars that are green coloured.\r\n\r\n"
                + "This is usually best for focusing on planets or surfaces, especially with high noise.\r\n"
                + "If your target is surrounded by a black area, turn up the black level to exclude this area\r\n"
                + "from the calculation. Excluded areas will be shown striped.\r\n\r\n"
                + "You can use the area selection tool to calculate only for a subarea of the frame.";

        }
    }
}
