/*
 * Holds a capture area's size, binning factor and image type as one settable record filled in by
 * its constructor.
 */
using System.Drawing;

namespace AlvaRa.ASISDK.ObjectModel
{
	public class CaptureAreaInfo
	{
		public Size Size { get; set; }

		public int Binning { get; set; }

		public ASICameraDll.ImageType ImageType { get; set; }

		public CaptureAreaInfo(Size size, int binning, ASICameraDll.ImageType imageType)
		{
			Size = size;
			Binning = binning;
			ImageType = imageType;
		}
	}
}
