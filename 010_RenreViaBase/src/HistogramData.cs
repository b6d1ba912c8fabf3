/*
 * Holds per-channel histogram counts and derives statistics, centile points and coarser copies
 * from them. Channel 0 holds luminance or mono, and colour histograms carry red, green and blue
 * after it. Adjust and ReduceLength build new instances through Shorten, which merges runs of
 * neighbouring bins. GetStats may write into channel 0 of this instance.
 */
using System;
using System.Linq;
using RenreVia.Base.Annotations;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class HistogramData
    {
        [NotNull]
        public int[][] Values { get; }
        public HistogramData([NotNull] int[][] values)
        {
            Values = values ?? throw new ArgumentNullException(nameof(values));
        }
        public (double Mean, double Deviation) GetStats()
        {
            var search = Values[0];
            // When a colour histogram has an all-zero channel 0, that channel is filled in place
            // with the sum of the three colour channels. This instance's Values[0] stays changed
            // after the call.
            if (Values.Length > 3 && search.All(x => x == 0))
            {
                for (int i = 0; i < search.Length; i++)
                {
                    search[i] = Values[1][i] + Values[2][i] + Values[3][i];
                }
            }
            return CalculateStats(search);
        }

        /// <summary>
        /// The mean is Σi·n/Σn and the deviation is √(Σi²·n/Σn − mean²). Counts [0,2,2] give a mean
        /// of 1.5 and a deviation of 0.5. All-zero counts give NaN for both.
        /// </summary>
        public static (double Mean, double StdDev) CalculateStats(int[] histo)
        {
            var sumy = 0.0;
            var sumn = 0.0;
            var sumy2 = 0.0;
            for (int i = 0; i < histo.Length; i++)
            {
                sumy += i * (double)histo[i];
                sumn += histo[i];
                sumy2 += i * ((double)i) * histo[i];
            }
            var mean = sumy / sumn;
            var sd = Math.Sqrt(sumy2 / sumn - mean * mean);
            return (mean, sd);
        }
        public HistogramData Adjust(int bitDepth, int effectiveBitDepth, int colorPlanes, bool debayer)
        {
            // Keeps four channels for colour or debayered data and only channel 0 otherwise.
            var target = (colorPlanes > 1 || debayer) ? 4 : 1;
            if (bitDepth == effectiveBitDepth || effectiveBitDepth == 0) return new HistogramData(Values.Take(target).ToArray());
            // An effective depth above the container depth makes Pow return a fraction, which
            // casts to 0 and is caught below.
            var divisor = (int)Math.Pow(2, bitDepth - effectiveBitDepth);
            if (divisor < 1)
            {
                Logger.Warn($"Inconsistent frame data : EffectiveBitDepth={effectiveBitDepth}, BitDepth={bitDepth}");
                divisor = 1;
            }
            return new HistogramData(Values.Take(target).Select(x => Shorten(x, divisor)).ToArray());
        }

        public HistogramData ReduceLength(int newLength)
        {
            var valLen = Values[0].Length;
            if(valLen <= newLength) return this;
            // Because of integer division the result can be longer than asked. For example, 65536
            // bins reduced toward 1000 uses divisor 65 and gives 1009 bins. newLength must be
            // positive.
            var divisor = valLen / newLength;
            return new HistogramData(Values.Select(x => Shorten(x, divisor)).ToArray());
        }

        private static int[] Shorten(int[] source, int divisor)
        {
            // The length rounds up so a partial last run keeps its counts: 10 bins with divisor 4
            // give 3.
            var retVal = new int[(source.Length + divisor - 1) / divisor];
            for (int i = 0; i < source.Length; i++)
            {
                retVal[i / divisor] += source[i];
            }
            return retVal;
        }

        public int[] GetCentilePoints(float centile)
        {
            return Values.Select(x => this.FindCentilePoint(x, centile)).ToArray();
        }

        private int FindCentilePoint(int[] data, float centile)
        {
            // The target is truncated, and the first bin whose running total reaches it is
            // returned. Centile 0 gives 0, and data.Length comes back only if the target is never
            // reached.
            var mustSum = (int)(data.Sum() / 100.0 * centile);
            var sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum += data[i];
                if (sum >= mustSum) return i;
            }

            return data.Length;
        }
    }
}
