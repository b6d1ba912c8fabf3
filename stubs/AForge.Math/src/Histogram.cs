// Stands in for AForge.Math.Histogram (AForge.Math.dll): counts per integer value with statistics.
using System;

namespace AForge.Math
{
    public class Histogram
    {
        public Histogram(int[] values)
        {
            Values = values;
            long total = 0;
            double sum = 0;
            Min = -1;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == 0) continue;
                if (Min < 0) Min = i;
                Max = i;
                total += values[i];
                sum += (double)i * values[i];
            }
            if (Min < 0) Min = 0;
            TotalCount = total;
            Mean = total == 0 ? 0 : sum / total;

            double var = 0;
            for (int i = 0; i < values.Length; i++)
            {
                var d = i - Mean;
                var += d * d * values[i];
            }
            StdDev = total == 0 ? 0 : System.Math.Sqrt(var / total);

            // The median is the first value at which the running count reaches half the total.
            long half = total / 2, run = 0;
            for (int i = 0; i < values.Length; i++)
            {
                run += values[i];
                if (run >= half && total > 0)
                {
                    Median = i;
                    break;
                }
            }
        }

        public int[] Values { get; }
        public double Mean { get; }
        public double StdDev { get; }
        public int Median { get; }
        public int Min { get; }
        public int Max { get; }
        public long TotalCount { get; }
    }
}
