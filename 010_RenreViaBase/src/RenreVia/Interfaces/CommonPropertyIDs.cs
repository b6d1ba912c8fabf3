/*
 * Categories a property control reports through its Id, separate from its free-text Name.
 */
namespace RenreVia.Interfaces
{
	public enum CommonPropertyIDs
	{
		Other = 0,
		Exposure = 1,
		FrameRate = 2,
		Pan = 3,
		Tilt = 4,
		Resolution = 5,
		ColourSpace = 6,
		OutputFormat = 7,
		Focus = 8,
		FilterWheel = 9,
		FrameFilter = 10
	}
}
