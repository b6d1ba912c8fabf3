/*
 * The answer CanSupportFormat gives, rising from NotSupported to Optimal, so a larger value means
 * better support.
 */
namespace RenreVia.Base
{
	public enum ColourSpaceSupportLevel
	{
		NotSupported = 0,
		Lossy = 1,
		Inefficient = 2,
		Optimal = 3,
	}
}
