using System;

namespace RenreVia.ImageProcessing
{
	public class StarRADecMag
	{
		public double Ra { get; }

		public double Dec { get; }

		public double Magnitude { get; }

		public StarRADecMag(double ra, double dec, double magnitude)
		{
			Ra = ra;
			Dec = dec;
			Magnitude = magnitude;
		}

		public StarXYValue ToXyValue(double pixelsPerDegree, double minMagnitude)
		{
			// Convert RA/Dec to x/y
			double theta = Ra * 15 * Math.PI / 180.0;
			// Distance from the pole is 90 - |Dec|, so both hemispheres are drawn the same way
			// around their pole.
			double x = pixelsPerDegree * (90 - Math.Abs(Dec)) * Math.Cos(theta);
			double y = pixelsPerDegree * (90 - Math.Abs(Dec)) * Math.Sin(theta);

			// We want to use the stars intensity for triangle stuff, so we convert the
			// magnitude into relative intensity
			var t = Math.Pow(100, (minMagnitude - Magnitude) / 5.0);

			return new StarXYValue(x, y, t);
		}
	}
}
