/*
 * Writes a histogram, one int array of counts per channel, to a comma-separated text file. The
 * file holds a channel header, rows of per-channel mean level, peak count and peak level, then one
 * row per level with each channel's count. Peaks ignore the lowest 20% of levels. Write errors are
 * logged with whether the target folder exists and then rethrown.
 */
using RenreVia.Base.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RenreVia.Base.FileWriters
{
    static class HistogramWriter
    {
        public static void WriteHistogramImpl(string histogramFileName, int[][] histogram)
        {
            // A null histogram writes nothing and creates no file.
            if (histogram == null)
                return;

            try
            {
                var sb = new StringBuilder();
                // One channel is labelled Lum; any other channel count gets the four labels Lum,
                // Red, Green, Blue.
                sb.AppendLine(histogram.Length == 1 ? "Channel:,Lum" : "Channel:,Lum, Red, Green, Blue");
                sb.Append("Means:,");
                for (int i = 0; i < histogram.Length; i++)
                {
                    sb.Append(HistogramMean(histogram[i]));
                    if (i < histogram.Length - 1)
                        sb.Append(", ");
                }
                sb.AppendLine();
                sb.AppendLine("Note: Peaks measured from 20% upward");
                sb.Append("Peaks:,");
                for (int i = 0; i < histogram.Length; i++)
                {
                    sb.Append(HistogramPeak(histogram[i]));
                    if (i < histogram.Length - 1)
                        sb.Append(", ");
                }
                sb.AppendLine();
                sb.Append("PeaksLevels:,");
                for (int i = 0; i < histogram.Length; i++)
                {
                    sb.Append(HistogramPeakLevel(histogram[i]));
                    if (i < histogram.Length - 1)
                        sb.Append(", ");
                }
                sb.AppendLine();
                // The row count comes from the first channel, and every other channel is indexed
                // up to the same length.
                var count = histogram[0].Length;
                for (int i = 0; i < count; i++)
                {
                    sb.Append($"{i}, ");

                    for (int j = 0; j < histogram.Length; j++)
                    {
                        sb.Append(histogram[j][i]);
                        if (j < histogram.Length - 1)
                            sb.Append(", ");
                    }

                    sb.AppendLine();
                }

                File.WriteAllText(histogramFileName, sb.ToString());
            }
            catch (Exception ex)
            {
                // The log line records whether the target folder exists before the exception is
                // rethrown to the caller.
                Logger.Warn(ex, $"Failed to write capture histogram to {histogramFileName} : Directory Exists? : { (new FileInfo(histogramFileName))?.Directory?.Exists}");
                throw;
            }
        }

        // Excludes the first X% of levels for peak calculation (these are likely to be dominated by the number of 
        // zero pixels in the background of an image, and we are normally interested in the upper end of the histogram)
        const int PeakExcludedPercentile = 20;

        private static int HistogramPeak(IReadOnlyList<int> ints)
        {
            var max = 0;
            // Integer division: 256 levels give a start of 51, so levels 51 to 255 are searched;
            // fewer than 5 levels give a start of 0.
            var start = ints.Count * PeakExcludedPercentile / 100;
            for (var i = start; i < ints.Count; i++)
            {
                if (ints[i] > max)
                    max = ints[i];
            }
            return max;
        }

        private static int HistogramPeakLevel(IReadOnlyList<int> ints)
        {
            // Returns the index of the first largest count in the searched range, or -1 when every
            // count there is zero.
            var max = -1;
            var maxVal = 0;
            var start = ints.Count * PeakExcludedPercentile / 100;
            for (var i = start; i < ints.Count; i++)
            {
                if (ints[i] > maxVal)
                {
                    maxVal = ints[i];
                    max = i;
                }
            }
            return max;
        }

        private static float HistogramMean(IReadOnlyList<int> values)
        {
            var meanVal = 0F;
            var sum = 0F;
            for (int i = 0; i < values.Count; i++)
            {
                sum += values[i];
                // Weighted mean level: counts [0,2,2] give (0*0 + 1*2 + 2*2) / 4 = 1.5. An
                // all-zero channel gives 0/0, which is NaN for float.
                meanVal += (float)i * values[i];
            }
            return meanVal / sum;
        }
    }
}
