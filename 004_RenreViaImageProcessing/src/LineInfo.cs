using System;
using System.Diagnostics;
using System.Drawing;

namespace RenreVia.ImageProcessing
{
	[DebuggerDisplay("a={Angle}, r={Radius}, {RelativeIntensity}")]
	public class LineInfo
	{
		/// <summary>
		/// Copies a Hough line into degrees and signed radius, scaling down lines lying exactly on
		/// a diagonal.
		/// </summary>
		public LineInfo(HoughLine houghLine)
		{
			Radius = houghLine.Radius;
			Angle = houghLine.Theta;
			Intensity = houghLine.Intensity;
			RelativeIntensity = houghLine.RelativeIntensity;

			// Only 45 and 135 degrees match, so e.g. an intensity of 100 drops to 70 for them.
			if (Angle % 90 == 45)
			{
				// Down weight 45°, since we sometimes mistake transverse lines for diagonal lines
				Intensity = (int) (Intensity * 0.7);
				RelativeIntensity *= 0.7;
			}
		}

		/// <summary>
		/// Draws the line across a rectangle whose origin is taken to be its centre, with y
		/// pointing up.
		/// </summary>
		public void DrawLine(Graphics g, Rectangle rc, Pen pen)
		{
			// Picking 2 points of the line is easy...
			var r = Radius;
			var theta = Angle;
			// A negative radius is the same line with the normal turned 180 degrees, so flip both
			// to keep r non-negative.
			if (r < 0)
			{
				theta += 180;
				r = -r;
			}
			theta = theta / 180 * Math.PI;

			var x1 = rc.Width / 2;
			var y1 = rc.Height / 2;

			double xh, xh2, yh, yh2;

			// Avoid azimuth = 90
			if (Angle % 180 != 0)
			{
				// There is nothing special about these lines
				// we basically step over azimuth from start to end

				xh = -x1;
				xh2 = x1;
				yh = (-(Math.Cos(theta) *  xh) + r) / Math.Sin(theta);
				yh2 = (-(Math.Cos(theta) * xh2) + r) / Math.Sin(theta);

			}
			else
			{
				// The azimuth is special, we need to iterate B
				xh = r * Math.Cos(theta);
				xh2 = r * Math.Cos(theta);
				yh= y1;
				yh2 = -y1;
			}
			// Shift from centre-origin, y-up coordinates to the top-left-origin, y-down
			// coordinates of the Graphics surface.
			xh += x1;
			xh2 += x1;
			yh = y1 - yh;
			yh2 = y1 - yh2;
			g.DrawLine(pen, (float)xh, (float)yh, (float)xh2, (float)yh2);
		}

		public double Intensity { get; set; }
		public double RelativeIntensity { get; set; }
		public double Angle { get; set; }
		public double Radius { get; set; }
	}
}
