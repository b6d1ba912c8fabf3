// Stands in for AForge.Math.FourierTransform (AForge.Math.dll): the discrete Fourier transform.
using System;

namespace AForge.Math
{
    public static class FourierTransform
    {
        public enum Direction
        {
            Forward = 1,
            Backward = -1
        }

        /// <summary>
        /// One-dimensional DFT in place, O(n²). The forward transform is scaled by 1/n, the
        /// backward one is not, so Forward then Backward gives back the input.
        /// </summary>
        public static void DFT(Complex[] data, Direction direction)
        {
            int n = data.Length;
            if (n == 0)
                return;
            var result = new Complex[n];
            // Forward uses e^(-i...), backward e^(+i...).
            double sign = direction == Direction.Forward ? -1 : 1;
            for (int k = 0; k < n; k++)
            {
                double re = 0, im = 0;
                for (int j = 0; j < n; j++)
                {
                    // (j*k) mod n keeps the angle small and exact for large indices.
                    double angle = sign * 2 * System.Math.PI * ((long)j * k % n) / n;
                    double c = System.Math.Cos(angle), s = System.Math.Sin(angle);
                    re += data[j].Re * c - data[j].Im * s;
                    im += data[j].Re * s + data[j].Im * c;
                }
                result[k] = new Complex(re, im);
            }
            double scale = direction == Direction.Forward ? 1.0 / n : 1.0;
            for (int k = 0; k < n; k++)
                data[k] = new Complex(result[k].Re * scale, result[k].Im * scale);
        }
    }
}
