using System;
using AForge;
using AForge.Math;
using AForge.Imaging.Filters;

namespace RenreVia.ImageProcessing
{
	/// <summary>
	/// Line described by theta and radius.
	/// Line equation: r = x * cos(t) + y * sin (t).
	/// </summary>
	public class HoughLine : IComparable
	{
		public readonly double Theta;
		public readonly double Radius;

		public readonly double Intensity;
		/// <summary>
		/// Relative intensity for this line: Intensity / maximumIntensity.
		/// </summary>
		public readonly double RelativeIntensity;

		/// <summary>
		/// The relative intensity is taken as given and is not derived from intensity here.
		/// </summary>
		public HoughLine(double theta, double radius, double intensity, double relativeIntensity)
		{
			Theta = theta; Radius = radius;
			Intensity = intensity; RelativeIntensity = relativeIntensity;
		}

		/// <summary>
		/// Sorting puts the strongest line first. Comparing with a non-HoughLine throws
		/// InvalidCastException.
		/// </summary>
		public int CompareTo(object value)
		{
			// descending
			return -this.Intensity.CompareTo(((HoughLine)value).Intensity);
		}
	}
}
