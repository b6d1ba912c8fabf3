/*
 * Estimates a star's full width at half maximum from a 2D array of pixel values indexed [x, y].
 * CalculateFWHM first rejects oversized, near-saturated or all-black input with a Message.
 * Otherwise it finds the intensity-weighted centre, takes the weighted mean squared distance from
 * it, and converts that spread into a FWHM returned as Score.
 */
using System;
using System.Drawing;
using System.Linq;

namespace RenreVia.ImageProcessing
{
    public class FWHMCalculator
    {
        private readonly double[,] _values;
        private readonly int _ymax;
        private readonly int _xmax;

        public FWHMCalculator(double[,] values)
        {
            _values = values;
            _xmax = _values.GetLength(0);
            _ymax = _values.GetLength(1);
        }


        public FocusResult CalculateFWHM(double maxVal)
        {
            
            if (_xmax > 400 || _ymax > 400)
            {
                return new FocusResult { Message = "The selected area is too large. Enable the selection area from the toolbar and select an area at most 200 pixels on a side." };
            }
            // The brightest pixel is compared with 95% of the caller's maxVal; with maxVal =
            // 65535, anything above about 62258 is rejected.
            var maxValue = CalcMax();

            // If the maximum value is too close to saturation, the fit will be dreadful
            if (maxValue > maxVal * 0.95)
            {
                return new FocusResult { Message = "The star is too bright (close to saturation), which may give inaccurate results. Reduce exposure or choose a dimmer star." };
            }
            
            //If the whole image is black then we cannot get values above the threshold
            if (maxValue == 0)
            {
                return new FocusResult { Message = "No pixels are above the black level - increase exposure or reduce the black level." };
            }
            
            PointF centreOfMass = CalculateCentreOfMass();
            double numerator = 0;
            double denominator = 0;
            for (int x = 0; x < _xmax; x++)
            {
                for (int y = 0; y < _ymax; y++)
                {
                    double distance = Distance(centreOfMass, new PointF(x, y));
                    numerator = numerator + _values[x, y] * distance * distance;
                    denominator = denominator + _values[x, y];
                }
            }

            // The RMS radius of a round star spans two axes, so sigma is that radius over √2.
            double rms = Math.Sqrt((numerator / (denominator - 1)) / 2);
            // Applies the Gaussian relation FWHM = 2√(2 ln 2) σ ≈ 2.355 σ, so σ = 2 gives a Score
            // of about 4.71.
            return new FocusResult { Score = rms * 2 * Math.Sqrt(2 * Math.Log(2)) };
        }


        private double CalcMax()
        {
            // Starting at double.MinValue lets any value, including a negative one, become the
            // maximum; an empty array returns double.MinValue.
            double max = double.MinValue;
            for (int x = 0; x < _xmax; x++)
            {
                for (int y = 0; y < _ymax; y++)
                {

                    if (_values[x, y] > max)
                    {
                        max = _values[x, y];
                    }

                }
            }
            return max;

        }

        private static double Distance(PointF a, PointF b)
        {
            return Math.Sqrt(((a.X - b.X) * (a.X - b.X)) + ((a.Y - b.Y) * (a.Y - b.Y)));
        }

        private PointF CalculateCentreOfMass()
        {


            // Intensity-weighted mean of x and y; a zero total makes the coordinates NaN or
            // infinite.
            double sumX = 0;
            double sumY = 0;
            double total = 0;
            for (int x = 0; x < _xmax; x++)
            {
                for (int y = 0; y < _ymax; y++)
                {
                    sumX = sumX + x * _values[x, y];
                    sumY = sumY + y * _values[x, y];
                    total = total + _values[x, y];

                }
            }
            return new PointF((float)(sumX / total), (float)(sumY / total));

        }

    }

    /// <summary>
    /// Carries either a Score on success or a Message explaining why no score was computed;
    /// CalculateFWHM never sets FocusPosition.
    /// </summary>
    public class FocusResult
    {
        public int? FocusPosition { get; set; }

        public double? Score;
        public string Message;
    }
}
