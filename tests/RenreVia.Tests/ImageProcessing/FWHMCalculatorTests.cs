/*
 * Checks FWHMCalculator on synthetic Gaussian stars. Two unsaturated widths must score their known
 * FWHM. A near-saturated star and an oversized area must each give no score and an explanatory
 * message.
 */
using System;
using RenreVia.ImageProcessing;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    public class FWHMCalculatorTests
    {
        private static double[,] Star(int size, double sigma, double peak)
        {
            var v = new double[size, size];
            // For size 41 the centre is pixel 20, so the peak falls exactly on a pixel.
            var c = (size - 1) / 2.0;
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                    v[x, y] = peak * Math.Exp(-((x - c) * (x - c) + (y - c) * (y - c)) / (2 * sigma * sigma));
            return v;
        }

        [Fact]
        public void AGaussianStarScoresItsFullWidthAtHalfMaximumAndSaturatedOrLargeAreasAreRefused()
        {
            // FWHM = 2√(2 ln 2) sigma
            Assert.Equal(2.3548 * 1.5, new FWHMCalculator(Star(41, 1.5, 150)).CalculateFWHM(255).Score.Value, 1);
            // Sigma 4 should give about 9.42 pixels. Precision 1 compares both values rounded to
            // one decimal place.
            Assert.Equal(2.3548 * 4.0, new FWHMCalculator(Star(41, 4.0, 150)).CalculateFWHM(255).Score.Value, 1);

            var saturated = new FWHMCalculator(Star(41, 2.0, 250)).CalculateFWHM(255);
            Assert.Null(saturated.Score);
            Assert.Contains("saturation", saturated.Message);

            var large = new FWHMCalculator(new double[401, 10]).CalculateFWHM(255);
            Assert.Null(large.Score);
            Assert.Contains("too large", large.Message);
        }
    }
}
