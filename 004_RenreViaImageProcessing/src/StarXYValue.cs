/*
 * Holds a star's X/Y position and value, and converts them to a StarInfo, narrowing each double to
 * float.
 */
namespace RenreVia.ImageProcessing
{
	public class StarXYValue
	{
		public double X { get; }

		public double Y { get; }

		public double Value { get; }

		public StarXYValue(double x, double y, double value)
		{
			X = x;
			Y = y;
			Value = value;
		}

		public StarInfo ToStarInfo(int index = -1)
		{
			return new StarInfo((float) X, (float) Y, (float) Value, index);
		}
	}
}
