/*
 * Turns each row of real samples into spectrum magnitudes, lazily, one array per row.
 */
using AForge.Math;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.ImageProcessing
{
    public class FourierUtil
    {
        public static IEnumerable<double[]> Transform(List<double[]> samples)
        {
            foreach (var row in samples)
            {
                Complex[] rowComplexes = row.Select(x => new Complex(x, 0)).ToArray();
                FourierTransform.DFT(rowComplexes, FourierTransform.Direction.Forward);
                // Real input gives a mirrored spectrum, so the upper half adds nothing.
                yield return rowComplexes.Select(x => x.Magnitude).Take(rowComplexes.Length / 2).ToArray();
            }
        }
    }
}
