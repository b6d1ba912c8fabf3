/*
 * Integer codes for a frame's colour layout: mono, RGB, or one of seven Bayer mosaic orders.
 */
using System.Drawing.Imaging;

namespace RenreVia.Base
{
	public enum ColourSpaceId : int
	{
		Mono = 0,
		RGB = 1,
		Bayer_RGGB = 2,
		Bayer_GRBG = 3,
		Bayer_GBRG = 4,
		Bayer_BGGR = 5,
		Bayer_CYYM = 6,
		Bayer_YMCY = 7,
		Bayer_MYYC = 8,
	}

}
